/*
 * Plain holders for script data: a named object with string parameters, whose ToString prints a
 * header line and then one "key : value" line per entry, and a record of four string fields.
 */
using System;
using System.Collections.Generic;

namespace CalculMental.Fenetre
{
    public class ScriptObject
    {
        public string Name = "";
        public Dictionary<string,string> Param = new Dictionary<string,string>();

        public override string ToString()
        {
            string output = "ScriptObject : " + Name + "\n";

            foreach (KeyValuePair<string, string> kvp in Param)
            {
                output += kvp.Key + "  :  " + kvp.Value + "\n";
            }
            return output;
        }
    }

    public class VariablesAleat
    {
        public string Name = "";
        public string Type = "";
        public string Value = "";
        public string Param = "";
    }
}
