/*
 * Attribute that carries a fixed display text for an enum member, read back by
 * EnumExtension.ToDescription.
 */
using System;

namespace ELLEDEX.Framework.Common
{
    public class EnumDescription : Attribute
    {
        private string _text;

        public string Text
        {
            get
            {
                return this._text;
            }
        }

        public EnumDescription(string text)
        {
            this._text = text;
        }
    }
}
