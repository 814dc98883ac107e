/*
 * Keeps a named calculation text and turns a field name into the bracketed token that marks a
 * field inside it. Fields returns the object's own list, so additions made through it change this
 * expression.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class Expression
    {
        private const string _fieldStart = "[";
        private const string _fieldEnd = "]";

        private string _name = "";
        private List<string> _fields = new List<string>();
        private string _calculation = "";

        public Expression(string name, string calculation)
        {
            _name = name;
            _calculation = calculation;
        }

        public string Name
        {
            get { return _name; }
        }

        public List<string> Fields
        {
            get { return _fields; }
        }

        public string Calculation
        {
            get { return _calculation; }
        }

        /// <summary>
        /// Wraps the name in the bracket markers, so "Amount" gives "[Amount]". Brackets already in
        /// the name are not escaped.
        /// </summary>
        public string FieldInCalculation(string field)
        {
            return String.Format("{0}{1}{2}", _fieldStart, field, _fieldEnd);
        }
    }
}
