/*
 * Parses and formats a group-by setting written as text. The text is either a built-in keyword, a
 * RegEx(...) or RegExAdv(...) pattern, a quoted fixed text, or any other parameter name.
 * FromString sorts the trimmed text into ParameterType and Value, and ToString writes it back in
 * the same syntax. Setting ParameterType to Undefined also clears Value.
 */
using Autodesk.Revit.DB;
using System;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    public class GroupByParameter
    {
        private GroupByParameterType _parameterType = GroupByParameterType.Undefined;
        private string _value="";

        public GroupByParameter(string value)
        {
            // For keyword inputs Value stays "", because FromString only assigns Value for
            // patterns, fixed text and named parameters.
            FromString(value);            
        }
        public GroupByParameter(GroupByParameterType parameterType)
            : this(parameterType, "")
        { }
        public GroupByParameter(GroupByParameterType parameterType, string value)
        {
            ParameterType = parameterType;
            Value = value;
        }
        public GroupByParameterType ParameterType
        {
            get { return _parameterType; }
            set { 
                _parameterType = value;
                // Clearing here keeps an Undefined setting from carrying leftover text. Because of
                // this, FromString's early return needs no separate reset of Value.
                if (value == GroupByParameterType.Undefined)
                    _value = "";
            }
        }
        public string Value
        {
            get { return string.IsNullOrEmpty(_value) ? "" : _value; }
            set { _value = value; }
        }

        public void FromString(string value)
        {
            // Empty input, whitespace-only input and a lone quote all become Undefined. A single "
            // would otherwise pass both quote checks below and give Substring(1, -1).
            if (string.IsNullOrEmpty(value) || value.Trim().Length == 0 || value.Trim()=="\"")
            {
                ParameterType = GroupByParameterType.Undefined;
                return;
            }
            value = value.Trim();

            // Keywords match without regard to case after trimming, so " LEVEL " gives Level.
            // Value is not reset in these cases; an earlier Value stays but is not printed by
            // ToString.
            switch (value.ToLower())
            {
                case "level":
                    ParameterType = GroupByParameterType.Level;
                    break;
                case "category":
                    ParameterType = GroupByParameterType.Category;
                    break;
                case "family":
                    ParameterType = GroupByParameterType.Family;
                    break;
                case "group":
                    ParameterType = GroupByParameterType.Group;
                    break;
                case "objecttype":
                    ParameterType = GroupByParameterType.ObjectType;
                    break;
                case "phasecreated":
                    ParameterType = GroupByParameterType.PhaseCreated;
                    break;
                case "phasedemolished":
                    ParameterType = GroupByParameterType.PhaseDemolished;
                    break;
                case "containsnumber":
                    ParameterType = GroupByParameterType.ContainsNumber;
                    break;
                default:
                    // The prefix is matched without regard to case, but the closing ")" is checked
                    // on the trimmed text itself. "RegExAdv(" does not match this branch, because
                    // its seventh character is "A", not "(".
                    if (value.ToLower().StartsWith("regex(") && value.EndsWith(")"))
                    {
                        ParameterType = GroupByParameterType.RegEx;
                        // Example: "RegEx(^A\d+)" has length 12, so Substring(6, 5) gives ^A\d+.
                        Value = value.Substring(6, value.Length-7);
                    }
                    else if (value.ToLower().StartsWith("regexadv(") && value.EndsWith(")"))
                    {
                        ParameterType = GroupByParameterType.RegExAdv;
                        // Example: "RegExAdv(x)" has length 11, so Substring(9, 1) gives x.
                        Value = value.Substring(9, value.Length -10);
                    }
                    else if (value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        ParameterType = GroupByParameterType.FixedText;
                        // Example: "\"Wall\"" gives Wall. Two quotes alone, "\"\"", give FixedText
                        // with an empty Value.
                        Value = value.Substring(1, value.Length - 2);
                    }
                    else
                    {
                        // Any other text, including an unknown keyword, becomes a parameter name,
                        // stored trimmed.
                        ParameterType = GroupByParameterType.NamedParameter;
                        Value = value;
                    }
                    break;
            }

        }

        /// <summary>
        /// Writes the setting back in the syntax FromString reads, so Undefined, pattern and
        /// fixed-text settings parse back to the same setting. A named parameter whose value is a
        /// keyword, or is wrapped in quotes, is read back as that keyword or as fixed text instead.
        /// </summary>
        public override string ToString()
        {
            switch (ParameterType)
            { 
                case  GroupByParameterType.Undefined:
                    return "";
                case GroupByParameterType.NamedParameter:
                    return Value;
                case GroupByParameterType.FixedText:
                    return string.Format("\"{0}\"", Value);
                case GroupByParameterType.RegEx:
                    return string.Format("RegEx({0})", Value);
                case GroupByParameterType.RegExAdv:
                    return string.Format("RegExAdv({0})", Value);
                default:
                    // Keyword types print their enum name, for example PhaseCreated, which
                    // FromString matches without regard to case.
                    return ParameterType.ToString();
            }
        }

        

        
    }

}
