/*
 * Saves and loads one object as XML using a DataContractSerializer bound to the type parameter.
 * Write produces UTF-8 without a byte order mark. Read returns the type's default value when the
 * file is missing or cannot be read. Both methods log exceptions instead of throwing them and
 * close the XML writer or reader in finally.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace JALDETIX.Win.Common
{
	public class XmlController<T>
	{
		public void Write(string path, object obj)
		{
			XmlWriter writer = null;

			try
			{
				var serializer = new DataContractSerializer(typeof(T));
				var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
				writer = XmlWriter.Create(path, settings);
				serializer.WriteObject(writer, obj);
			}
			catch (Exception ex)
			{
				DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		public T Read(string path)
		{
			XmlReader reader = null;

			try
			{
				if (File.Exists(path))
				{
					var serializer = new DataContractSerializer(typeof(T));
					reader = XmlReader.Create(path);
					return (T)serializer.ReadObject(reader);
				}
				else
				{
					return default(T);
				}
			}
			catch (Exception ex)
			{
				DebugLog.PutLog(ex.ToString(), DebugLog.Division.Error);
				return default(T);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}
	}
}
