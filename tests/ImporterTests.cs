/*
 * Tests the question importer in two ways. One way runs QuestionImporter.exe under mono in a
 * temporary folder and checks its standard output. The other drives QuestionsImport directly
 * against a DataLayerDb. Each test instance gets its own folder holding a copied Demo mandator
 * file and a fresh database built from schema.sql, with user 7 'admin' inserted. The in-process
 * helper writes a one-category pool, then calls ImportFromFile, SyncQuestionsByTimeStamp and
 * ApplyImportedToDatalayer in that order. Dispose deletes the folder.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;

using Viversa.BizObjects.Tas.DataLayers;
using Viversa.BizObjects.Tas.Questions;

using Xunit;

namespace Tests
{
    public class ImporterTests : IDisposable
    {
        /// <summary>
        /// The same id goes into the users row and into every QuestionsImport, so both refer to one
        /// mandator.
        /// </summary>
        private const string MandatorId = "6f1c2a4e-3b7d-4c5e-9a8f-1d2e3f4a5b6c";
        /// <summary>
        /// The examples, schema.sql and QuestionImporter.exe are all read from the test's base
        /// directory.
        /// </summary>
        private static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A new Guid per instance keeps tests apart, since xUnit builds one instance per test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly DataLayerDb _dataLayer;

        public ImporterTests()
        {
            // This mandators/Demo layout matches the mandatorconfbasedir value "mandators" used by
            // the configs, read from the folder the exe runs in.
            Directory.CreateDirectory(Path.Combine(_folder, "mandators", "Demo"));
            File.Copy(Path.Combine(Output, "examples", "mandators", "Demo", "Mandator.xml"), Path.Combine(_folder, "mandators", "Demo", "Mandator.xml"));
            // The database file lives inside the folder, so Dispose removes it along with
            // everything else.
            _dataLayer = new DataLayerDb("Data Source=" + Path.Combine(_folder, "questions.db"));
            _dataLayer.ExecuteNonQuery(null, File.ReadAllText(Path.Combine(Output, "schema.sql")));
            // User 7 with login admin matches the id and login passed to QuestionsImport and the
            // "imported by admin" and changed_by checks.
            _dataLayer.ExecuteNonQuery(null, "INSERT INTO users (id, mandator_id, login) VALUES (7, @p0, 'admin')", MandatorId);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ImporterExeImportsThePool()
        {
            File.Copy(Path.Combine(Output, "examples", "pool.xml"), Path.Combine(_folder, "pool.xml"));
            File.Copy(Path.Combine(Output, "examples", "Import.config"), Path.Combine(_folder, "Import.config"));

            // The relative file names resolve because RunImporter sets the working directory to
            // the temp folder.
            string output = RunImporter("-i=pool.xml", "-c=Import.config");

            Assert.Contains("Package-name: \tFire safety 2026", output);
            Assert.Contains("Number of questions= \t3", output);
            Assert.Contains("Mandator Demo successfuly imported by admin.", output);
            Assert.Contains("Updated: 0, created: 2 learning recommendations.", output);
            Assert.Single(Directory.GetFiles(_folder, "Progress_*.log"));
            DataTable questions = Query("SELECT question_id, category_id, language_id, changed_by FROM questions ORDER BY question_id");
            // Integer columns come back as Int64, hence 1031L and 7L.
            Assert.Equal(new object[] { "Q1", "C1", 1031L, 7L }, questions.Rows[0].ItemArray);
            Assert.Equal(3, questions.Rows.Count);
            Assert.Equal(6, Query("SELECT * FROM answers").Rows.Count);
            Assert.Equal("CO2", Query("SELECT text FROM answers WHERE question_id = 'Q1' AND correct = 1").Rows[0][0]);
        }

        [Fact]
        public void ImporterExeReportsAnUnknownMandatorAndAMissingConfigFile()
        {
            File.WriteAllText(Path.Combine(_folder, "Unknown.config"),
                "<configuration><mandatorconfbasedir>mandators</mandatorconfbasedir><import><mandator>Nobody</mandator></import></configuration>");

            // pool.xml is not copied here, so these runs only exercise the config and mandator
            // checks.
            string unknown = RunImporter("-i=pool.xml", "-c=Unknown.config");
            string missing = RunImporter("-i=pool.xml", "-c=Missing.config");

            Assert.Contains("Mandator Nobody not found", unknown);
            // An unknown mandator must stop the run before any import output appears.
            Assert.DoesNotContain("Import Mandator", unknown);
            Assert.Contains("Config file not exists.", missing);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LockedQuestionIsUpdatedOnlyWithOverride(bool overrideQuestionLock)
        {
            Import(false, Question("Q1", "2026-01-01T00:00:00", "old"));
            // The lock is set directly in the database after the first import.
            _dataLayer.ExecuteNonQuery(null, "UPDATE questions SET locked = 1");

            string log;
            // The newer timestamp rules out the timestamp check, so only the lock can stop the
            // update.
            bool changed = Import(overrideQuestionLock, out log, Question("Q1", "2026-02-01T00:00:00", "new"));

            Assert.Equal(overrideQuestionLock, changed);
            Assert.Equal(overrideQuestionLock ? "new" : "old", Query("SELECT text FROM questions").Rows[0][0]);
            // With the override, nothing is logged, and the trimmed log is empty.
            Assert.Equal(overrideQuestionLock ? "" : "Question Q1 left as it is: it is locked.", log.Trim());
        }

        [Fact]
        public void OlderTimeStampIsLeftAlone()
        {
            Import(false, Question("Q1", "2026-02-01T00:00:00", "new"));

            string log;
            // A timestamp older than the stored one makes the apply step return false.
            Assert.False(Import(false, out log, Question("Q1", "2026-01-01T00:00:00", "old")));

            Assert.Equal("new", Query("SELECT text FROM questions").Rows[0][0]);
            Assert.Contains("Question Q1 left as it is", log);
        }

        [Fact]
        public void NewestOfOneIdTwiceInAPoolWins()
        {
            string log;
            // Three copies of Q1 in one pool must collapse to the March version. That leaves one
            // question row, two answer rows and no log text.
            Import(false, out log, Question("Q1", "2026-01-01T00:00:00", "old"), Question("Q1", "2026-03-01T00:00:00", "new"),
                   Question("Q1", "2026-02-01T00:00:00", "older"));

            Assert.Equal("new", Query("SELECT text FROM questions").Rows[0][0]);
            Assert.Equal("", log);
            Assert.Single(Query("SELECT * FROM questions").Rows);
            Assert.Equal(2, Query("SELECT * FROM answers").Rows.Count);
        }

        [Fact]
        public void LearningRecommendationsAreCreatedThenUpdated()
        {
            int updated, created;
            Import(false, Question("Q1", "2026-01-01T00:00:00", "old"));
            // The first pass finds no recommendation for C1, so it creates one as user 7.
            _dataLayer.UpdateAllLearningRecommendations(new Guid(MandatorId), out updated, out created, 7);
            Assert.Equal(new[] { 0, 1 }, new[] { updated, created });

            // Changing seminars makes the second pass an update, stamped with user 8.
            _dataLayer.ExecuteNonQuery(null, "UPDATE question_categories SET seminars = 'S-2'");
            _dataLayer.UpdateAllLearningRecommendations(new Guid(MandatorId), out updated, out created, 8);

            Assert.Equal(new[] { 1, 0 }, new[] { updated, created });
            Assert.Equal(new object[] { "C1", "S-2", 8L }, Query("SELECT category_id, seminars, changed_by FROM learning_recommendations").Rows[0].ItemArray);
        }

        private bool Import(bool overrideQuestionLock, params string[] questions)
        {
            string log;
            return Import(overrideQuestionLock, out log, questions);
        }

        private bool Import(bool overrideQuestionLock, out string log, params string[] questions)
        {
            string pool = Path.Combine(_folder, "pool.xml");
            // Every pool has one category C1 with seminars S-1, and the given question elements
            // are concatenated inside it.
            File.WriteAllText(pool, "<questionpool name='P' createdby='me' created='2026-01-01T00:00:00' seminars='S-1'>" +
                                    "<category id='C1' name='Cat'>" + string.Concat(questions) + "</category></questionpool>");
            QuestionsImport importer = new QuestionsImport(new Guid(MandatorId), 7, "admin", 1031, string.Empty, overrideQuestionLock);
            importer.ImportFromFile(pool);
            importer.SyncQuestionsByTimeStamp();
            StringWriter writer = new StringWriter();
            // The bool returned by the apply step and the text it wrote are handed back to the
            // test.
            bool changed = importer.ApplyImportedToDatalayer(_dataLayer, null, writer);
            log = writer.ToString();
            return changed;
        }

        private static string Question(string id, string timeStamp, string text)
        {
            // Each question carries two answers, the first marked correct, which the answer-row
            // counts depend on.
            return string.Format("<question id='{0}' timestamp='{1}'><text>{2}</text><answer correct='true'>a</answer><answer>b</answer></question>", id, timeStamp, text);
        }

        private DataTable Query(string sql)
        {
            return _dataLayer.GetDataTable(null, sql);
        }

        private string RunImporter(params string[] args)
        {
            // The exe path is quoted for spaces, but the arguments are joined with plain spaces,
            // so they must not contain spaces themselves.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Output, "QuestionImporter.exe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe buffer
                // cannot block the child process while the test waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
