/*
 * Checks an XML file against an XSD schema and returns the outcome as one flag. Validate loads the
 * schema, then reads the file through a validating reader. Schema errors reported to
 * ValidationSink, and exceptions in either step, all clear the shared field bValidated.
 */
using System;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace TouchKeyData
{
    public class ValidateTK
    {
        private bool bValidated = true;

        public ValidateTK()
        {

        }

        /// <summary>
        /// Only Error severity fails validation; warnings are ignored.
        /// </summary>
        public void ValidationSink(object sender, ValidationEventArgs args)
        {
            if (args.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                this.bValidated = false;
            }
        }

        public bool Validate(string url, string FileName, string XsdName, ValidationType vt)
        {
            XmlSchemaCollection xsdCollection = new XmlSchemaCollection();
            
            // Reset so a reused instance does not keep an earlier failure.
            this.bValidated = true;

            xsdCollection.ValidationEventHandler += new ValidationEventHandler(ValidationSink);


            try
            {
                // The schema is registered under a namespace URI ending in its own file name; url
                // needs a trailing separator because paths are joined by plain concatenation.
                xsdCollection.Add("http://tempuri.org/" + XsdName, url + XsdName);

            }
            catch (Exception)
            {
                this.bValidated = false;

            }

            // When the schema failed to load the collection is empty, the file is never read and
            // false is returned.
            if (xsdCollection.Count > 0)
            {

                XmlValidatingReader VR = null;
                XmlTextReader xtr = null;
                try
                {
                    xtr = new XmlTextReader(url + FileName);
                    VR = new XmlValidatingReader(xtr);

                    // The ValidationType isn't necessary to create an XmlValidatingReader, it defaults to .Auto if you don't set it. 
                    VR.ValidationType = vt;

                    VR.Schemas.Add(xsdCollection);
                    VR.ValidationEventHandler += new ValidationEventHandler(ValidationSink);

                    while (VR.Read() && this.bValidated) ;

                }
                catch(Exception)
                {
                    this.bValidated = false;
                }
                finally
                {
                    if (VR != null)
                        VR.Close();
                    
                    if (xtr != null)
                        xtr.Close();
                }
            }

            return this.bValidated;
        }
    }


}
