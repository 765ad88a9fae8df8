/*
 * Contract for license data that converts to XML and reports unsaved changes until Saved is
 * called.
 */
namespace OpenLicense.LicenseFile
{
	public interface ILicenseData
	{
		string ToXmlString();
		bool IsDirty { get; }
		void Saved();
	}
}
