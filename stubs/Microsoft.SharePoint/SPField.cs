// Stand-in for SharePoint, which is not on these machines: the fields of a picture library's items
// and the values of user, lookup and URL fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Counter,
        Text,
        File,
        DateTime,
        User,
        Lookup,
        URL,
        Computed
    }

    public class SPField
    {
        internal SPField(string internalName, SPFieldType type, Guid id)
        {
            InternalName = internalName;
            Type = type;
            Id = id;
        }

        public Guid Id { get; private set; }

        public string InternalName { get; private set; }

        public SPFieldType Type { get; private set; }

        public object GetFieldValue(string value)
        {
            if (Type == SPFieldType.User)
            {
                return new SPFieldUserValue(value);
            }
            return value;
        }
    }

    public class SPFieldCollection
    {
        private static readonly Dictionary<string, SPFieldType> libraryFields = new Dictionary<string, SPFieldType>
        {
            { "ID", SPFieldType.Counter },
            { "Name", SPFieldType.File },
            { "Title", SPFieldType.Text },
            { "Created", SPFieldType.DateTime },
            { "Author", SPFieldType.User },
            { "EncodedAbsUrl", SPFieldType.Computed },
            { "ServerUrl", SPFieldType.Computed }
        };
        private static readonly Dictionary<string, Guid> fieldIds = libraryFields.Keys.ToDictionary(name => name, name => Guid.NewGuid());

        public SPField this[Guid id]
        {
            get { return GetField(fieldIds.First(field => field.Value == id).Key); }
        }

        /// <summary>
        /// The field by its internal name; a name the library lacks throws, as in SharePoint.
        /// </summary>
        public SPField GetField(string strName)
        {
            string name = libraryFields.Keys.FirstOrDefault(field => string.Equals(field, strName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new ArgumentException(string.Format("The field {0} does not exist.", strName));
            }
            return new SPField(name, libraryFields[name], fieldIds[name]);
        }
    }

    public class SPFieldLookupValue
    {
        public SPFieldLookupValue(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new string[] { ";#" }, 2, StringSplitOptions.None);
            int id;
            int.TryParse(parts[0], out id);
            LookupId = id;
            LookupValue = parts.Length > 1 ? parts[1] : "";
        }

        public int LookupId { get; private set; }

        public string LookupValue { get; private set; }
    }

    /// <summary>
    /// A user field's value, id;#name; the name is the account that runs the site.
    /// </summary>
    public class SPFieldUserValue : SPFieldLookupValue
    {
        public SPFieldUserValue(string fieldValue)
            : base(fieldValue)
        {
            User = new SPUser(LookupValue);
        }

        public string SipAddress
        {
            get { return ""; }
        }

        public SPUser User { get; private set; }
    }

    /// <summary>
    /// No field of the stand-in's libraries holds a URL value.
    /// </summary>
    public class SPFieldUrlValue
    {
        public string Url { get; private set; }

        public string Description { get; private set; }
    }
}
