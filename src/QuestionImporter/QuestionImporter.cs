/*
 * Runs a console import of a question-pool XML file for one mandator and reports progress with
 * timestamps to the console and to a log file. Main first handles the command line and opens the
 * log, then walks the children of the config file's root element in document order. Those children
 * fill static fields (configuration base path, data layer, language, mandator, user, flags) that
 * the import step later reads, so settings placed before an import element take effect for it. The
 * import step loads the input file, syncs by timestamp, applies the result to the data layer and
 * can then refresh learning recommendations.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

using log4net;

using Viversa;
using Viversa.BizObjects;
using Viversa.BizObjects.Tas.DataLayers;
using Viversa.BizObjects.Tas.Questions;

using WELRODOR.Utils;

namespace QuestionImporter
{
    /// <summary>
    /// Imports virtual trainer questions . 
    /// </summary>
    public class QuestionImporter
    {
        /// constant for the root tag name) 
        private const string ROOT_TAG_NAME = "configuration";

        /// <summary> for logging </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(QuestionImporter));

        /// <summary> for logging </summary>
        private static TextWriter _outputStreamWriter = null;
        
        /// <summary> 
        /// <para>Settings read from the config file for console imports.</para>
        /// </summary>
        private static string _mandatorName = String.Empty;
        /// <summary>
        /// Stays Guid.Empty when the mandator name is unknown, and then the import block below is
        /// skipped.
        /// </summary>
        private static System.Guid _mandatorId = System.Guid.Empty;
        private static string _userLogin = String.Empty;
        /// <summary>
        /// Set to 0 when the login cannot be resolved; the import still runs with that value.
        /// </summary>
        private static int _userId = 0;
        /// <summary>
        /// Default used when the config has no language element or a non-numeric one.
        /// </summary>
        private static int _languageId = 1031;
        /// <summary>
        /// Built from the connectionstring element; if the config has none, a default DataLayerDb
        /// is created just before the data is applied.
        /// </summary>
        private static DataLayerDb _datalayer = null;
        private static bool _overrideQuestionLock = false;
        /// <summary>
        /// Defaults to true, so recommendations are refreshed unless the config turns this off.
        /// </summary>
        private static bool _updateLearningRecommendations = true;

        /// <summary>
        /// Used for the usage text and to replace the #LF# placeholder in the package summary.
        /// </summary>
        private const string _eoln = "\r\n";

        /// <summary>
        /// Konsoleimport
        /// </summary>
        /// <param name="args"></param>
        private static void Main(string[] args)
        {
            // The logo is printed before the help check, so it also appears with the usage text.
            ShowLogo();

            Arguments arguments = new Arguments(args);
            string configFile = "Import.config";
            // May be null when -i is absent; it is passed on to the importer without a check.
            string inputFile = arguments["i"];

            // A -c path that does not exist is ignored without a message, and Import.config is
            // used instead.
            if (String.IsNullOrEmpty(arguments["c"]) == false && File.Exists(arguments["c"]))
            {
                configFile = arguments["c"];
            }

            // Any run without arguments shows the help and waits for ENTER instead of importing.
            if ((arguments["h"] != null) || (arguments["?"] != null) || (args.Length == 0))
            {
                Console.WriteLine(ShowUsage());
                Console.WriteLine("");
                Console.WriteLine("Press ENTER to continue...");
                Console.ReadLine();
                return;
            }
            
            // Create output log file
            const string LOG_FILE_NAME_FORMAT = "Progress_{0}.log";
            // The timestamp has one-second resolution, so two runs started in the same second
            // share one log name, and File.CreateText overwrites the earlier file.
            string startTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            string logFile = string.Format(LOG_FILE_NAME_FORMAT, startTime);
            try
            {
                _outputStreamWriter = File.CreateText(logFile);
            }
            catch(Exception ex)
            {
                Console.WriteLine(string.Format("Problem to create log file {0}: {1}", logFile, ex.Message));
                log.Error(string.Format("Problem to create log file {0}: {1}", logFile, ex.Message), ex);
                // Without a log file nothing is imported.
                return;
            }

            try
            {
                // Checked again because the default Import.config may not exist either.
                if (!String.IsNullOrEmpty(configFile) && File.Exists(configFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configFile);
                    // Only the first configuration element is processed. If there is none, the
                    // indexer yields null and the resulting exception is reported by the catch
                    // below.
                    foreach (XmlNode child in doc.GetElementsByTagName(ROOT_TAG_NAME)[0].ChildNodes)
                    {
                        // Lower-casing makes element names case-insensitive; names that match no
                        // case are ignored.
                        string name = child.Name.ToLower();
                        switch (name)
                        {
                            case "mandatorconfbasedir":
                                // InnerXml is used, so the raw markup of the element becomes the
                                // value.
                                ConfigAccessor.ConfigurationBasePath = child.InnerXml;
                                break;
                            case "connectionstring":
                                _datalayer = new DataLayerDb(child.InnerXml);
                                break;
                            case "language":
                                // A non-numeric value keeps the previous language, 1031 by
                                // default, and logs which value is kept.
                                int languageId;
                                if (int.TryParse(child.InnerXml, out languageId))
                                    _languageId = languageId;
                                else
                                    WriteLine(string.Format("Language {0} is not a number, {1} is used", child.InnerXml, _languageId));
                                break;
                            case "import":
                                // Children are read in document order, and each one overwrites the
                                // static field it sets.
                                foreach (System.Xml.XmlNode ch in child.ChildNodes)
                                {
                                    string nm = ch.Name.ToLower();

                                    switch (nm)
                                    {
                                        case "mandator":
                                            _mandatorName = ch.InnerXml;
                                            // An unknown name gives Guid.Empty, which the login
                                            // lookup below and the import check both depend on.
                                            _mandatorId = BOMandator.MandantId(_mandatorName);
                                            if (_mandatorId == Guid.Empty)
                                                WriteLine(string.Format("Mandator {0} not found", _mandatorName));
	                                        break;
                                        case "login":
                                            _userLogin = ch.InnerXml;
                                            // The lookup uses the mandator id current at this
                                            // point, so mandator must come before login inside the
                                            // import element.
                                            int? uId = BOUser.GetUserIdFromUsername(_userLogin, _mandatorId, true);
                                            if (! uId.HasValue)
                                            {
                                                WriteLine(string.Format("User {0} not found", ch.InnerXml));
                                                _userId = 0;
                                            }
                                            else
                                                _userId = uId.Value;
                                            break;
                                        case "overridequestionlock":
                                            // Text that GetBool cannot read falls back to false,
                                            // which leaves the question lock in force.
                                            _overrideQuestionLock = WELRODOR.Utils.CommonHelper.GetBool(ch.InnerXml, false);
	                                        if (_overrideQuestionLock)
	                                            WriteLine("Question lock will be overrided!");
	                                        break;
                                        case "updatelearningrecommendations":
                                            // Here the fallback is true, matching the field
                                            // default.
                                            _updateLearningRecommendations = WELRODOR.Utils.CommonHelper.GetBool(ch.InnerXml, true);
                                            if (_updateLearningRecommendations)
                                                WriteLine("Learning recommendations will be updated after import!");
                                            break;
                                        default:
	                                        break;
                                    }
                                }

                                // Each import element runs its own import with the static state as
                                // it stands, so a later import element inherits values set by an
                                // earlier one.
                                if (_mandatorId != Guid.Empty)
                                {
                                    // Import Mandator
                                    WriteLine(string.Format("Import Mandator {0}.", _mandatorName));

                                    QuestionsImport importer = new QuestionsImport(_mandatorId, _userId, _userLogin, _languageId, string.Empty, _overrideQuestionLock);

                                    WriteLine("Load XML file in memory ...");

                                    // A null package only skips the summary; syncing and applying
                                    // still run.
                                    QuestionsImport.PackageInfo p = importer.ImportFromFile(inputFile);
                                    if (p != null)
                                    {
                                        // Placeholders are replaced after formatting, so #TAB#
                                        // becomes a tab and #LF# becomes CRLF; #LF##LF# ends the
                                        // block with a blank line.
                                        WriteLine(string.Format("Package-name: #TAB#{0}#LF#" +
                                                                "Created by: #TAB#{1}#LF#" +
                                                                "Created at: #TAB#{2}#LF#" +
                                                                "Number of question-categories= #TAB#{3}#LF#" +
                                                                "Number of questions= #TAB#{4}#LF#" +
                                                                "Seminars: #TAB#{5}#LF##LF#",
                                                                p.PackageName,
                                                                p.UserName,
                                                                p.CreationDate,
                                                                p.NrQuestionCategories.ToString(),
                                                                p.NrQuestions.ToString(),
                                                                p.Seminars)
                                                                .Replace("#LF#", _eoln)
                                                                .Replace("#TAB#", "\t"));
                                    }
                                    // Runs before the data is applied, so the applied data
                                    // reflects the timestamp sync.
                                    importer.SyncQuestionsByTimeStamp();

                                    if (_datalayer == null)
                                        _datalayer = new DataLayerDb();

                                    // The log writer is handed to the importer so that its
                                    // messages go to the same progress file; false means nothing
                                    // was imported.
                                    if (importer.ApplyImportedToDatalayer(_datalayer, null, _outputStreamWriter))
                                    {
                                        // Import mandator import succeeded
                                        WriteLine(string.Format("Mandator {0} successfuly imported by {1}.", _mandatorName, _userLogin));

                                        if (_updateLearningRecommendations)
                                        {
                                            // Update Learning recommendations
                                            WriteLine("Updating Learning recommendations ...");

                                            // Initialised only because they are out arguments; the
                                            // call overwrites both.
                                            int created_lr_cnt = 0;
                                            int updated_lr_cnt = 0;
                                            // Runs only after a successful apply and is attributed
                                            // to the resolved user id.
                                            _datalayer.UpdateAllLearningRecommendations(
                                                _mandatorId, out updated_lr_cnt, out created_lr_cnt, _userId);

                                            WriteLine(string.Format("Updated: {0}, created: {1} learning recommendations.", 
                                                updated_lr_cnt, created_lr_cnt));
                                        }
                                    }
                                    else
                                    {
                                        // Import mandator found
                                        WriteLine(string.Format("Mandator {0} found, but nothing imported.", _mandatorName));
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                    WriteLine("Config file not exists.");
                    
            }
            catch (Exception ex)
            {
                // Any exception ends processing of the remaining config elements; only its message
                // reaches the console and log file, while log4net gets the full exception.
                WriteLine(ex.Message);
                log.Error(ex);
            }
            finally
            {
                // The writer is always set by this point because Main returns earlier when it
                // cannot be created; flushing before closing keeps the last lines.
                if (_outputStreamWriter != null)
                {
                    _outputStreamWriter.Flush();
                    _outputStreamWriter.Close();
                }
            }
        }

        private static void ShowLogo()
        {
            Console.WriteLine("");
            Console.WriteLine("VIVERSA(C) " + 
                Assembly.GetExecutingAssembly().GetName().Name + 
                " V." + Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
        }

        private static string ShowUsage()
        {
             // The text starts and ends with a blank line, and the caller adds another one after
             // it.
             return _eoln +
                    "Usage:\r\n" +
                    "QuestionImporter.exe -i=\\relativepath\\questionPool.xml [-c=\\relativepath\\myImport.config] [-?]\r\n" +
                    _eoln +
                    "Mandatory Arguments:\r\n" +
                    "\t-i: input xml file containing question pool xml\r\n" +
                    "Optional Arguments:\r\n" +
                    "\t-c: config file, if not set Import.config is used\r\n" +
                    "\t-h: shows this help\r\n" +
                    "\t-?: shows this help\r\n" + 
                    _eoln;
        }

        private static void WriteLine(string text)
        {
            // Every line is prefixed with the local date and time, using the current culture
            // format.
            text = DateTime.Now.ToString() + " " + text;
            // When the log file is open, each line goes to both the console and the file;
            // otherwise it goes only to the console.
            if (_outputStreamWriter != null)
            {
                // Write to Console for monitoring
                Console.WriteLine(text);

                // when logfile exists, it will be used, else console only!
                _outputStreamWriter.WriteLine(text);
            }
            else
                Console.WriteLine(text);
        }
    }
}
