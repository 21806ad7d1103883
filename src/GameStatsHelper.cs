/*
 * Converts objects to and from XML strings with XmlSerializer.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

public class GameStatsHelper
{

	//Public Static Functions//

	public static string SerializeToString<T>(T toSerialize)
	{
		// Uses the runtime type, so a derived object is written as itself; a null argument throws
		// here.
		XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
		StringWriter textWriter = new StringWriter();

		xmlSerializer.Serialize(textWriter, toSerialize);
		return textWriter.ToString();
	}

	public static T DeserializeFromString<T>(string toDeserialize)
	{
		// Reads using T, so the XML must match the shape that T serializes to.
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

		StringReader textReader = new StringReader(toDeserialize);
		T returnValue = (T)xmlSerializer.Deserialize(textReader);
		return returnValue;
	}
}
