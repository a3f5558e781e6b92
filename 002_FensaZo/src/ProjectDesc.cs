/*
 * Reads a project description XML file and turns the path it names for the database into an
 * absolute path. Load first clears every path field, then checks the root element name and
 * resolves the DataBaseFile attribute against the folder holding the project file. Load fills only
 * DataBaseFileName, so the other five paths stay empty after it runs. GetFullPath and
 * MakeRelativePath convert paths between relative and absolute form.
 */
using System;
using System.IO;
using System.Xml;

namespace FensaZo
{
    internal class ProjectDesc
    {
        public string DataBaseFileName
        {
            get { return m_dataBaseFileName; }
            set { m_dataBaseFileName = value; }
        }

        public string HomePlayersFile
        {
            get { return m_homePlayersFile; }
            set { m_homePlayersFile = value; }
        }

        public string VisitPlayersFile
        {
            get { return m_visitPlayersFile; }
            set { m_visitPlayersFile = value; }
        }

        public string HomeTeamFile
        {
            get { return m_homeTeamFile; }
            set { m_homeTeamFile = value; }
        }

        public string VisitTeamFile
        {
            get { return m_visitTeamFile; }
            set { m_visitTeamFile = value; }
        }

        public string GameInfoFile
        {
            get { return m_gameInfoFile; }
            set { m_gameInfoFile = value; }
        }

        /// <summary>
        /// Returns "" when either argument is empty, and returns a rooted filePath unchanged.
        /// Otherwise it joins the two, so "C:\proj" and "data\db.sqlite" give
        /// "C:\proj\data\db.sqlite".
        /// </summary>
        protected string GetFullPath(string projPath, string filePath)
        {
            if (String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(projPath))
                return ("");
            if (Path.IsPathRooted(filePath))
                return (filePath);
            return (Path.Combine(projPath, filePath));
        }

        /// <summary>
        /// An empty fromPath returns toPath unchanged. The separator added below makes Uri treat
        /// fromPath as a folder, so the result is relative to that folder and not to its parent. It
        /// uses forward slashes like a URI, so "C:\proj" and "C:\proj\data\db.sqlite" give
        /// "data/db.sqlite".
        /// </summary>
        protected static string MakeRelativePath(string fromPath, string toPath)
        {
            if (String.IsNullOrEmpty(fromPath))
            {
                return (toPath);
            }
            if (String.IsNullOrEmpty(toPath))
            {
                throw new System.ArgumentNullException("toPath");
            }

            Uri fromUri = new Uri(fromPath + Path.DirectorySeparatorChar);
            Uri toUri = new Uri(toPath);

            Uri relativeUri = fromUri.MakeRelativeUri(toUri);
            String relativePath = relativeUri.ToString();

            return relativePath;
        }

        private static string s_xmlFieldRootElement = "HockeyDataBaseFiller";

        private static string s_xmlDataBaseFile = "DataBaseFile";


        private string m_dataBaseFileName = "";
        private string m_homePlayersFile = "";
        private string m_visitPlayersFile = "";
        private string m_homeTeamFile = "";
        private string m_visitTeamFile = "";
        private string m_gameInfoFile = "";

        private void Reset()
        {
            m_dataBaseFileName = "";
            m_homePlayersFile = "";
            m_visitPlayersFile = "";
            m_homeTeamFile = "";
            m_visitTeamFile = "";
            m_gameInfoFile = "";
        }

        /// <summary>
        /// Reset runs before the file is read, so a load that throws leaves every path empty
        /// instead of the previous values. A missing DataBaseFile attribute comes back as "", and
        /// GetFullPath keeps it "".
        /// </summary>
        public void Load(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException();

            Reset();

            XmlDocument xmlProjFile = new System.Xml.XmlDocument();
            xmlProjFile.Load(fileName);

            //5.1 Проверим, что в этом файле описание проекта.
            if (String.Compare(xmlProjFile.DocumentElement.Name, s_xmlFieldRootElement, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                throw new InvalidOperationException("Unsupported file's format");
            }

            // A relative DataBaseFile value is resolved against this folder, not against the
            // process working directory.
            string projPath = Path.GetDirectoryName(fileName);

            m_dataBaseFileName = GetFullPath(projPath, xmlProjFile.DocumentElement.GetAttribute(s_xmlDataBaseFile));
        }
    }
}
