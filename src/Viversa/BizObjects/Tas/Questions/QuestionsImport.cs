using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

using Viversa.BizObjects.Tas.DataLayers;

namespace Viversa.BizObjects.Tas.Questions
{
    /// <summary>
    /// Imports a question pool file into a mandator's question categories and questions. The pool's
    /// root element has the attributes name, createdby, created and seminars; it holds category
    /// elements (id, name), and these hold question elements (id, timestamp) with a text element and
    /// answer elements, the right one marked correct="true".
    /// </summary>
    public class QuestionsImport
    {
        /// <summary>What the pool file says of itself.</summary>
        public class PackageInfo
        {
            public string PackageName { get; set; }
            public string UserName { get; set; }
            public DateTime CreationDate { get; set; }
            public int NrQuestionCategories { get; set; }
            public int NrQuestions { get; set; }
            public string Seminars { get; set; }
        }

        private readonly Guid _mandatorId;
        private readonly int _userId;
        private readonly int _languageId;
        private readonly string _seminars;
        private readonly bool _overrideQuestionLock;
        private PackageInfo _package;
        private List<XmlElement> _categories = new List<XmlElement>();
        private List<XmlElement> _questions = new List<XmlElement>();

        /// <param name="userId">The user written as the one who changed the rows.</param>
        /// <param name="seminars">The seminars the categories are imported with; empty takes the pool's own.</param>
        public QuestionsImport(Guid mandatorId, int userId, string userLogin, int languageId, string seminars, bool overrideQuestionLock)
        {
            _mandatorId = mandatorId;
            _userId = userId;
            _languageId = languageId;
            _seminars = seminars;
            _overrideQuestionLock = overrideQuestionLock;
        }

        /// <summary>Reads the pool file into memory; null where there is no file to read.</summary>
        public PackageInfo ImportFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            _categories = root.SelectNodes("category").Cast<XmlElement>().ToList();
            _questions = root.SelectNodes("category/question").Cast<XmlElement>().ToList();
            _package = new PackageInfo
            {
                PackageName = root.GetAttribute("name"),
                UserName = root.GetAttribute("createdby"),
                CreationDate = XmlConvert.ToDateTime(root.GetAttribute("created"), XmlDateTimeSerializationMode.Unspecified),
                NrQuestionCategories = _categories.Count,
                NrQuestions = _questions.Count,
                Seminars = root.GetAttribute("seminars")
            };
            return _package;
        }

        /// <summary>Where the pool holds one question id more than once, keeps the one with the newest time stamp.</summary>
        public void SyncQuestionsByTimeStamp()
        {
            _questions = _questions.GroupBy(q => q.GetAttribute("id"))
                .Select(g => g.OrderByDescending(TimeStamp).First())
                .ToList();
        }

        /// <summary>
        /// Writes the categories and questions in memory: new ones are inserted; a stored question is
        /// updated only when the imported time stamp is newer and it isn't locked, or the lock is overridden.
        /// </summary>
        /// <param name="transaction">The transaction to write in; null writes in one of its own, committed at the end.</param>
        /// <param name="writer">Gets a line for each question left as it is.</param>
        /// <returns>Whether anything was inserted or updated.</returns>
        public bool ApplyImportedToDatalayer(DataLayerDb dataLayer, IDbTransaction transaction, TextWriter writer)
        {
            IDbTransaction ownTransaction = transaction == null ? dataLayer.BeginTransaction() : null;
            IDbTransaction tx = transaction ?? ownTransaction;
            string seminars = string.IsNullOrEmpty(_seminars) && _package != null ? _package.Seminars : _seminars;
            bool changed = false;
            try
            {
                foreach (XmlElement category in _categories)
                {
                    object[] values = { _mandatorId, category.GetAttribute("id"), _languageId, category.GetAttribute("name"), seminars, _userId };
                    int rows = dataLayer.ExecuteNonQuery(tx, "INSERT OR IGNORE INTO question_categories " +
                        "(mandator_id, category_id, language_id, name, seminars, changed_by) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", values);
                    rows += dataLayer.ExecuteNonQuery(tx, "UPDATE question_categories SET name = @p3, seminars = @p4, changed_by = @p5 " +
                        "WHERE mandator_id = @p0 AND category_id = @p1 AND language_id = @p2 AND (name <> @p3 OR seminars <> @p4)", values);
                    changed |= rows > 0;
                }

                foreach (XmlElement question in _questions)
                {
                    string id = question.GetAttribute("id");
                    DateTime timeStamp = TimeStamp(question);
                    object[] values = { _mandatorId, id, _languageId, ((XmlElement)question.ParentNode).GetAttribute("id"),
                                        timeStamp, question["text"].InnerText, _userId };
                    DataTable stored = dataLayer.GetDataTable(tx, "SELECT time_stamp, locked FROM questions " +
                        "WHERE mandator_id = @p0 AND question_id = @p1 AND language_id = @p2", values);
                    if (stored.Rows.Count == 0)
                    {
                        dataLayer.ExecuteNonQuery(tx, "INSERT INTO questions (mandator_id, question_id, language_id, category_id, time_stamp, text, changed_by) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", values);
                    }
                    else if (Convert.ToDateTime(stored.Rows[0]["time_stamp"]) >= timeStamp)
                    {
                        writer.WriteLine("Question {0} left as it is: the stored one is not older.", id);
                        continue;
                    }
                    else if (Convert.ToBoolean(stored.Rows[0]["locked"]) && !_overrideQuestionLock)
                    {
                        writer.WriteLine("Question {0} left as it is: it is locked.", id);
                        continue;
                    }
                    else
                    {
                        dataLayer.ExecuteNonQuery(tx, "UPDATE questions SET category_id = @p3, time_stamp = @p4, text = @p5, changed_by = @p6 " +
                            "WHERE mandator_id = @p0 AND question_id = @p1 AND language_id = @p2", values);
                        dataLayer.ExecuteNonQuery(tx, "DELETE FROM answers WHERE mandator_id = @p0 AND question_id = @p1 AND language_id = @p2", values);
                    }

                    int position = 0;
                    foreach (XmlElement answer in question.SelectNodes("answer"))
                    {
                        dataLayer.ExecuteNonQuery(tx, "INSERT INTO answers (mandator_id, question_id, language_id, position, text, correct) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", _mandatorId, id, _languageId, position++, answer.InnerText, answer.GetAttribute("correct") == "true");
                    }
                    changed = true;
                }

                if (ownTransaction != null)
                    ownTransaction.Commit();
            }
            finally
            {
                if (ownTransaction != null)
                    ownTransaction.Dispose();
            }
            return changed;
        }

        private static DateTime TimeStamp(XmlElement question)
        {
            return XmlConvert.ToDateTime(question.GetAttribute("timestamp"), XmlDateTimeSerializationMode.Unspecified);
        }
    }
}
