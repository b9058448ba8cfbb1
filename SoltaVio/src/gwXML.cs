using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
namespace SoltaVio
{
    /// <summary>
    /// XML file helpers that report failure through their return value and never throw.
    /// </summary>
    public class gwXML
    {
        public gwXML()
        {
            
        }

        /// <summary>
        /// Warning! 
        /// It can get only exceptions if program has no access to file system.
        /// differenly it will take them but silently.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Boolean SerializeObjectNoStatic(object obj, string fileName)
        {
            if (fileName == null)
                return false;
            if (obj == null)
                return false;
            try
            {
                // FileMode.Create truncates an existing backup. If serialization throws, the
                // streams are still closed, and the file may be left partial.
                using (FileStream myFileStream = new FileStream(fileName, FileMode.Create))
                using (StreamWriter myStreamWriter = new StreamWriter(myFileStream))
                {
                    XmlSerializer mySerializer = new XmlSerializer(obj.GetType());
                    mySerializer.Serialize(myStreamWriter, obj);
                    myStreamWriter.Close();
                    myFileStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Warning! 
        /// It silently takes an exception if program has no access to file or some bugs in Serialzer attribute.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Object DeserializeObjectNoStatic(string fileName, Type type)
        {
            Object tempObject = null;
            // A bare ".xml" comes from a name built from an empty serial, so it is treated as
            // having no file.
            if (fileName == ".xml")
                return null;

            if(!File.Exists( fileName ))
                return null;

            try
            {
                using (FileStream myFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (StreamReader myStreamReader = new StreamReader(myFileStream))
                {
                    XmlReader myReader = XmlReader.Create(myStreamReader, null);

                    // Reads forward until the first node from which the serializer gives an object,
                    // and returns only that one.
                    while (myReader.Read() && tempObject == null)
                    {
                        if (type != null)
                        {
                            XmlSerializer mySerializer = new XmlSerializer(type);
                            tempObject = mySerializer.Deserialize(myReader);
                        }
                    }
                    myStreamReader.Close();
                    myFileStream.Close();
                }

            }
            catch (Exception ex)
            {

            }

            return tempObject;
        }


    }
}
