// Stand-in for the maker's CoreFoundation CHK_NET request service LORVAVEX.MINETRA.CoreFoundation.CHK_NET.Model.CLS_RequestService:
// builds the XML call documents of the maker's request server and reads its answers. The maker's request server is not
// part of this program and there is none here, so SaveRequestSAT refuses. Only the members the in-build code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVAVEX.MINETRA.CoreFoundation.CHK_NET.Model
{
    public class CLS_RequestService
    {
        /// <summary>Builds &lt;Call Name="callName"&gt;&lt;Param Name="k" Value="v"/&gt;...&lt;/Call&gt;.</summary>
        public XDocument CreateXML_Call(string callName, Dictionary<string, string> parameters)
        {
            XElement call = new XElement("Call", new XAttribute("Name", callName ?? string.Empty));
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> p in parameters)
                {
                    call.Add(new XElement("Param", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value ?? string.Empty)));
                }
            }
            return new XDocument(call);
        }

        /// <summary>Sends a call to the maker's request server: there is no such server here.</summary>
        public XDocument SaveRequestSAT(XDocument call)
        {
            throw new NotSupportedException("El servidor de solicitudes no está disponible.");
        }

        /// <summary>
        /// Reads an attribute of the element reached by the path root/section/element (e.g. Response/Answer/Result);
        /// empty when the element or attribute is missing.
        /// </summary>
        public string GetValueAttrib(XDocument document, string root, string section, string element, string attribute)
        {
            if (document == null || document.Root == null || document.Root.Name.LocalName != root)
            {
                return string.Empty;
            }
            XElement target = document.Root.Elements().Where(x => x.Name.LocalName == section)
                .Elements().FirstOrDefault(x => x.Name.LocalName == element);
            XAttribute value = target == null ? null : target.Attributes().FirstOrDefault(a => a.Name.LocalName == attribute);
            return value == null ? string.Empty : value.Value;
        }
    }
}
