/*
 * Describes a constraint attached to a license file that can validate itself, convert to and from
 * XML, and report unsaved changes until Saved is called.
 */
using System.Drawing;
using System.Xml;

namespace OpenLicense.LicenseFile
{
	public interface IConstraint
	{
		OpenLicenseFile License { get; set; }
		string Name { get; set; }
		string Description { get; set; }
		Icon Icon { get; set; }

		bool Validate();

		void FromXml(string xmlData);

		void FromXml(XmlNode xmlData);

        void Dispose();

		string ToXmlString();

		bool IsDirty { get; }

		void Saved();
	}
}
