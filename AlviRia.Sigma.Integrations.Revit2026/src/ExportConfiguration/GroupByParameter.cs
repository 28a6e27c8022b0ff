/*
 * Parses and formats a grouping rule written as text. The text can be a fixed keyword, a
 * RegEx(...) or RegExAdv(...) wrapper, quoted fixed text, or otherwise the name of a parameter.
 * FromString sets ParameterType, and also Value for the wrapped, quoted and named forms. ToString
 * writes the same shapes back, so a rule survives a round trip through its text.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public class GroupByParameter
    {
        private GroupByParameterType _parameterType;
        private string _value = "";

        public GroupByParameter(string value)
        {
            FromString(value);
        }

        public GroupByParameter(GroupByParameterType parameterType)
            : this(parameterType, "")
        {
        }

        public GroupByParameter(GroupByParameterType parameterType, string value)
        {
            ParameterType = parameterType;
            Value = value;
        }
        
        public GroupByParameterType ParameterType
        {
            get
            {
                return _parameterType;
            }
            set
            {
                _parameterType = value;
                // Switching to Undefined clears any stored text, so an Undefined rule's Value is
                // empty.
                if (value == GroupByParameterType.Undefined)
                {
                    _value = "";
                }
            }
        }
        
        public string Value
        {
            get
            {
                // Returns "" instead of null, so callers and ToString never see a null Value.
                if (!string.IsNullOrEmpty(_value))
                {
                    return _value;
                }
                return "";
            }
            set
            {
                _value = value;
            }
        }

        public void FromString(string value)
        {
            // Null, blank text and a lone quote mark all count as Undefined. The lone quote must
            // be caught here because it both starts and ends with a quote, and the quoted branch
            // below would then call Substring(1, -1), which throws.
            if (value == null || value.Trim().Length == 0 || value.Trim() == "\"")
            {
                ParameterType = GroupByParameterType.Undefined;
            }
            else
            {
                value = value.Trim();
                // Keyword matching ignores case and surrounding spaces. A keyword match sets only
                // the type and leaves Value as it was.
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
                        // The prefix is compared in lower case, but the closing parenthesis is
                        // checked on the trimmed text. Example: "RegEx(^A\d+)" has length 12, so
                        // Substring(6, 5) yields "^A\d+".
                        if (value.ToLower().StartsWith("regex(") && value.EndsWith(")"))
                        {
                            ParameterType = GroupByParameterType.RegEx;
                            Value = value.Substring(6, value.Length - 7);
                        }
                        else if (value.ToLower().StartsWith("regexadv(") && value.EndsWith(")"))
                        {
                            ParameterType = GroupByParameterType.RegExAdv;
                            // 9 is the length of "regexadv(". For example, "RegExAdv(x)" has
                            // length 11, so Substring(9, 1) gives "x".
                            Value = value.Substring(9, value.Length - 10);
                        }
                        else if (value.StartsWith("\"") && value.EndsWith("\""))
                        {
                            // Strips the surrounding quotes, so "\"Wall\"" becomes Wall, and
                            // "\"\"" becomes FixedText with an empty Value.
                            ParameterType = GroupByParameterType.FixedText;
                            Value = value.Substring(1, value.Length - 2);
                        }
                        else
                        {
                            // Any other text is taken as a parameter name, kept trimmed but with
                            // its original case.
                            ParameterType = GroupByParameterType.NamedParameter;
                            Value = value;
                        }
                        break;
                }
            }
        }

        public override string ToString()
        {
            // Keyword types fall to the default branch and yield the enum name, e.g.
            // "PhaseCreated", which FromString matches case-insensitively. FixedText with an empty
            // Value yields "\"\"", which parses back to the same rule.
            switch (ParameterType)
            {
                case GroupByParameterType.Undefined:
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
                    return ParameterType.ToString();
            }
        }
    }
}
