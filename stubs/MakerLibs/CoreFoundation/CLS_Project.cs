// Stand-in for LORVAVEX.MINETRA.CoreFoundation.Chk_Net.BusinessLayer.CLS_Project (the maker's CoreFoundation library):
// the local project store, the file Projects.sys in the program's folder. Here a plain XML file:
//   <Projects><Project><Id>1</Id><ConfigurationName>...</ConfigurationName><PasswordServer>...</PasswordServer>...</Project></Projects>
// each child element of a <Project> giving the CLS_ProjectInfo property of the same name.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects;

namespace LORVAVEX.MINETRA.CoreFoundation.Chk_Net.BusinessLayer
{
    public class CLS_Project
    {
        public const string FileName = "Projects.sys";

        /// <summary>The project with this id from the local store, or null when the store lacks it (or there is no store).</summary>
        public CLS_ProjectInfo GetProjectFromSys(int id)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            if (!File.Exists(file))
            {
                return null;
            }
            XElement project = XDocument.Load(file).Root.Elements("Project")
                .FirstOrDefault(p => (string)p.Element("Id") == id.ToString());
            if (project == null)
            {
                return null;
            }
            var info = new CLS_ProjectInfo();
            foreach (XElement field in project.Elements())
            {
                PropertyInfo property = typeof(CLS_ProjectInfo).GetProperty(field.Name.LocalName);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(info, Convert.ChangeType(field.Value.Trim(), property.PropertyType));
                }
            }
            return info;
        }
    }
}
