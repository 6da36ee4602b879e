/*
 * Reads a configuration section that holds a list of AuthorizedLicense entries and can be built in
 * code to write one. Each entry carries three text attributes: OriginalName, Title and Countered.
 * The section exposes the list through Licenses. The list creates one AuthorizedLicenseElement per
 * child element and keys it by OriginalName. IsCountered converts between the stored text and a
 * bool.
 */
using System;
using System.Configuration;

namespace TalveTor.ProductFilter
{
	public class LicenseDefinitionSection : ConfigurationSection
	{
	    private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _propLicenses;

	    static LicenseDefinitionSection()
	    {
            // IsDefaultCollection lets the AuthorizedLicense elements sit directly inside the
            // section element rather than under a named wrapper element.
            _propLicenses = new ConfigurationProperty(null, typeof(LicenseDefinitionCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
            _properties = new ConfigurationPropertyCollection { _propLicenses };
	    }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public LicenseDefinitionCollection Licenses
        {
            get
            {
                return this[_propLicenses] as LicenseDefinitionCollection;
            }
            set
            {
                this[_propLicenses] = value;
            }
        }
	}

    public class LicenseDefinitionCollection : ConfigurationElementCollection
    {
        private static ConfigurationPropertyCollection _properties;

        public LicenseDefinitionCollection()
        {
            _properties = new ConfigurationPropertyCollection();
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // BasicMap lists entries directly under their element name, with no add, remove or
                // clear directives.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "AuthorizedLicense";
            }
        }

        /// <summary>
        /// Adds an entry from code in this assembly. Its key is taken from GetElementKey.
        /// </summary>
        internal void AddElement(AuthorizedLicenseElement element)
        {
            base.BaseAdd(element);
        }

        /// <summary>
        /// Called by the configuration system for each AuthorizedLicense child it reads.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new AuthorizedLicenseElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var license = element as AuthorizedLicenseElement;
            // An element of any other type throws ArgumentNullException rather than getting a key.
            if (!(element is AuthorizedLicenseElement))
            {
                throw new ArgumentNullException();
            }
            // Only OriginalName forms the collection key, so Title and Countered play no part in
            // it.
            return license.OriginalName;
        }
    }

    public class AuthorizedLicenseElement : ConfigurationElement
    {
        private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _propOriginalName;
        private static ConfigurationProperty _propTitle;
        private static ConfigurationProperty _propCountered;

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public AuthorizedLicenseElement()
        {
            // All three attributes default to null and are flagged IsKey. The collection key still
            // comes from GetElementKey alone.
            _propOriginalName = new ConfigurationProperty("OriginalName", typeof(string), null, ConfigurationPropertyOptions.IsKey);
            _propTitle = new ConfigurationProperty("Title", typeof(string), null, ConfigurationPropertyOptions.IsKey);
            _propCountered = new ConfigurationProperty("Countered", typeof(string), null, ConfigurationPropertyOptions.IsKey);
            _properties = new ConfigurationPropertyCollection { _propOriginalName, _propTitle, _propCountered };
        }

        public AuthorizedLicenseElement(string originalName, string title, bool isCountered)
            : this()
        {
            OriginalName = originalName;
            Title = title;
            IsCountered = isCountered;
        }

        public string OriginalName
        {
            get
            {
                return this[_propOriginalName] as string;
            }
            set
            {
                this[_propOriginalName] = value;
            }
        }

        public string Title
        {
            get
            {
                return this[_propTitle] as string;
            }
            set
            {
                this[_propTitle] = value;
            }
        }

        public bool IsCountered
        {
            get
            {
                string countered = this[_propCountered] as string;
                // A missing Countered attribute reads as false. bool.Parse accepts "true" or
                // "false" in any letter case and throws FormatException on other text such as
                // "yes".
                return bool.Parse(countered ?? "false");
            }
            set
            {
                // The value is stored as text: true is written as "True", which the getter parses
                // back to true.
                this[_propCountered] = value.ToString();
            }
        }
    }
}
