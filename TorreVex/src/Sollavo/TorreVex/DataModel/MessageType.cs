namespace Sollavo.TorreVex.DataModel
{
	using System.Xml.Serialization;

	/// <summary>
	/// Represents the type of a status message.
	/// </summary>
	public enum MessageType
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 matches no named type.
		/// </summary>
		INFO = 1, TEST = 2, FAIL = 3, ERROR = 4, SUCCESS = 5
	}
}
