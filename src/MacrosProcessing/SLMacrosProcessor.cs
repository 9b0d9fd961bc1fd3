/*
 * Expands macros such as [%Title%] or [%Author.name%] in templates with values from a SharePoint
 * list item. ExtractMacros must run first to fill the table from each template. InitializeMacros
 * then computes a replacement for every macro from one item, and Replace substitutes the
 * HTML-encoded replacements into a template. The table is keyed by the exact macro text and
 * persists across calls, so replacements hold the values of the last item initialised.
 */
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using System;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using System.Web;

namespace Dorririo.SharePoint.ImageSliderUP.MacrosProcessing
{
    class SLMacrosProcessor
    {
        /// <summary>
        /// Contains mapping for template macros with corresponding handlers.
        /// </summary>
        private Dictionary<string, SLMacro> macros = new Dictionary<string, SLMacro>();

        /// <summary>
        /// Matches an opening [ or {, a %, a field name without % or dots, an optional
        /// ".conversion", then % and ] or }. The brackets need not match. "[% Author.name %]" gives
        /// value "Author" and conv "name".
        /// </summary>
        private static Regex extractMacrosRegex
            = new Regex(@"[\[{]%\s*(?<value>[^%\.]*?)\s*(\.(?<conv>[^%]*?)\s*)?%[\]}]",
                         RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Null or empty templates are ignored. Duplicates are found by full macro text, so
        /// "[%Title%]" and "[% Title %]" become two entries for the same field. The conversion is
        /// lowercased, the field name is not.
        /// </summary>
        public void ExtractMacros(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return;
            }

            MatchCollection results = extractMacrosRegex.Matches(template);
            foreach (Match match in results)
            {
                var value = match.Groups["value"].Value;
                var conv = match.Groups["conv"].Value.ToLowerInvariant();
                var macro = match.Value;
                if (macros.ContainsKey(macro))
                {
                    continue;
                }
                SLMacro slMacro = new SLMacro();
                slMacro.value = value;
                slMacro.conv = conv;
                macros.Add(macro, slMacro);
            }
        }

        #region macro replacements
        /// <summary>
        /// Overwrites the replacement of every extracted macro with this item's value. It must be
        /// called for each item before Replace.
        /// </summary>
        internal void InitializeMacros(SPListItem listItem)
        {
            foreach (KeyValuePair<string, SLMacro> macro in macros)
            {
                var slMacro = macro.Value;
                slMacro.replacement = GetListItemValue(listItem, slMacro);
            }
        }

        /// <summary>
        /// A failing read is swallowed, and both that and a null value give an empty string.
        /// Lookup, User and URL fields get typed handling. Every other type uses ToString, so
        /// numbers and dates follow the current culture.
        /// </summary>
        private string GetListItemValue(SPListItem listItem, SLMacro macro)
        {
            if (listItem == null)
            {
                throw new ArgumentNullException("listItem");
            }
            SPField field = listItem.ParentList.Fields.GetField(macro.value);
            object fieldRawValue = null;
            try
            {
                fieldRawValue = listItem[field.Id];
            }
            catch { }
            if (fieldRawValue == null)
            {
                return "";
            }
            string replacement = "";
            switch (field.Type)
            {
                case SPFieldType.Lookup:
                    replacement = GetLookupFieldReplacement(macro, field, fieldRawValue);
                    break;
                case SPFieldType.User:
                    replacement = GetUserFieldReplacement(macro, field, fieldRawValue);
                    break;
                case SPFieldType.URL:
                    replacement = GetURLFieldReplacement(macro, field, fieldRawValue);
                    break;
                default:
                    replacement = fieldRawValue.ToString();
                    break;
            }
            return replacement;
        }

        /// <summary>
        /// "url" and "description" select one part of the link value. Any other conversion returns
        /// the raw stored text, and a value that cannot be parsed gives an empty string.
        /// </summary>
        private string GetURLFieldReplacement(SLMacro macro, SPField field, object fieldRawValue)
        {
            string replacement = "";
            SPFieldUrlValue urlValue = null;
            try
            {
                urlValue = (SPFieldUrlValue)field.GetFieldValue(fieldRawValue as string);
            }
            catch { }

            if (urlValue == null)
            {
                replacement = "";
            }
            else
            {
                switch (macro.conv)
                {
                    case "url":
                        replacement = urlValue.Url;
                        break;
                    case "description":
                        replacement = urlValue.Description;
                        break;
                    default:
                        replacement = fieldRawValue as string;
                        break;
                }
            }
            return replacement;
        }

        /// <summary>
        /// If the user value cannot be parsed, the raw stored text is used instead of an empty
        /// string.
        /// </summary>
        private string GetUserFieldReplacement(SLMacro macro, SPField field, object fieldRawValue)
        {
            string replacement = "";
            SPFieldUserValue userValue = null;
            try
            {
                userValue = (SPFieldUserValue)field.GetFieldValue(fieldRawValue as string);
            }
            catch { }

            if (userValue == null)
            {
                replacement = fieldRawValue as string;
            }
            else
            {
                replacement = GetUserString(fieldRawValue, userValue, macro.conv);
            }

            return replacement;
        }

        /// <summary>
        /// Unset properties leave an empty string. "fullemail" gives "Name [email]". An unknown
        /// conversion returns the raw stored text, such as "12;#Name".
        /// </summary>
        private static string GetUserString(object fieldRawValue, SPFieldUserValue userValue, string conv)
        {
            string replacement = "";
            switch (conv)
            {
                case "id":
                    replacement = userValue.LookupId.ToString();
                    break;
                case "value":
                    replacement = userValue.LookupValue;
                    break;
                case "sipaddress":
                    if (!string.IsNullOrEmpty(userValue.SipAddress))
                    {
                        replacement = userValue.SipAddress;
                    }
                    break;
                case "name":
                    if (userValue.User != null && !string.IsNullOrEmpty(userValue.User.Name))
                    {
                        replacement = userValue.User.Name;
                    }
                    break;
                case "email":
                    if (userValue.User != null && !string.IsNullOrEmpty(userValue.User.Email))
                    {
                        replacement = userValue.User.Email;
                    }
                    break;
                case "loginname":
                    if (userValue.User != null && !string.IsNullOrEmpty(userValue.User.LoginName))
                    {
                        replacement = userValue.User.LoginName;
                    }
                    break;
                case "fullemail":
                    if (userValue.User != null)
                    {
                        replacement = string.Format("{0} [{1}]", userValue.User.Name, userValue.User.Email);
                    }
                    break;
                default:
                    replacement = fieldRawValue as string;
                    break;
            }
            return replacement;
        }

        /// <summary>
        /// For a raw value "12;#Text", "id" gives "12" and "value" gives "Text". A parse failure or
        /// any other conversion returns the raw text.
        /// </summary>
        private string GetLookupFieldReplacement(SLMacro macro, SPField field, object fieldRawValue)
        {
            string replacement = "";
            SPFieldLookupValue lookupValue = null;
            try
            {
                lookupValue = (SPFieldLookupValue)field.GetFieldValue(fieldRawValue as string);
            }
            catch { }
            if (lookupValue == null)
            {
                replacement = fieldRawValue as string;
            }
            else
            {
                switch (macro.conv)
                {
                    case "id":
                        replacement = lookupValue.LookupId.ToString();
                        break;
                    case "value":
                        replacement = lookupValue.LookupValue;
                        break;
                    default:
                        replacement = fieldRawValue as string;
                        break;
                }
            }
            return replacement;
        }
        #endregion

        /// <summary>
        /// Replaces each extracted macro with a plain string replace. Null or empty templates are
        /// returned unchanged. Macros in the template that were never extracted stay as literal
        /// text.
        /// </summary>
        internal string Replace(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template;
            }
            string replacedString = template;
            foreach (KeyValuePair<string, SLMacro> macro in macros)
            {
                var key = macro.Key;
                var slMacro = macro.Value;
                // Encoding turns a value like "<b>" into "&lt;b&gt;", so field values cannot add
                // markup.
                replacedString = replacedString.Replace(key, HttpUtility.HtmlEncode(slMacro.replacement));
            }
            return replacedString;
        }
    }
}
