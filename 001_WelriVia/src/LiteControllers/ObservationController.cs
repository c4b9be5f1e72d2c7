/*
 * Wraps one SQLite connection, taken from the platform's ISQLite service, to store and read
 * observations and their related rows: details, comments, assessments, next steps, media, likes,
 * pupils, IDs and config. The constructor creates those tables if they are absent. Generic methods
 * insert, update, delete, drop or create any mapped type, and typed getters look rows up by key,
 * parent ID or branch key. All but one method run under a static lock shared by every instance, so
 * calls on the connection are serialised. When nothing matches, a getter returns null, an empty
 * collection or a new blank object, depending on the method.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelriVia.Interfaces;
using Xamarin.Forms;
using WelriVia.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace WelriVia.LiteControllers
{
    public class ObservationController
    {
        /// <summary>
        /// Static, so every ObservationController instance shares this one lock. It guards every
        /// method except GetObservationIDByObservationID. C# locks are re-entrant, so a method
        /// holding it can call other locked methods on the same thread without deadlocking.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Set once in the constructor and used by every method afterwards.
        /// </summary>
        SQLite.SQLiteConnection database;

        /// <summary>
        /// Needs an ISQLite implementation registered with DependencyService, or Get returns
        /// nothing to call GetConnection on. Each CreateTable call creates the table only if it is
        /// missing, so constructing several instances is harmless. Child, Branch and
        /// UnObservationImage are queried later but are not created in this constructor.
        /// </summary>
        public ObservationController()
        {
            database = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            database.CreateTable<Observation>();
            database.CreateTable<ObservationDetails>();
            database.CreateTable<ObservationComment>();
            database.CreateTable<ObservationAssessment>();
            database.CreateTable<ObservationNextStep>();
            database.CreateTable<ObservationMedia>();
            database.CreateTable<ObservationID>();
            database.CreateTable<ConfigModel>();
            database.CreateTable<ObservationLike>();
            database.CreateTable<ObservationPupil>();
        }

        /// <summary>
        /// Returns a new empty list rather than null when the table has no rows, so callers can
        /// iterate the result directly.
        /// </summary>
        public List<T> GetAllTableItems<T>() where T : new()
        {
            lock (locker)
            {
                if (database.Table<T>().Count() == 0)
                {
                    return new List<T>();
                }
                return database.Table<T>().ToList();
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the table is empty.
        /// Otherwise returns the first row in the table's stored order, because no ordering is
        /// applied.
        /// </summary>
        public T GetFirstTableItem<T>() where T : new()
        {
            lock (locker)
            {
                if (database.Table<T>().Count() == 0)
                {
                    return default(T);
                }
                return database.Table<T>().First();
            }
        }

        /// <summary>
        /// Pages ObservationID rows for one branch. n is the page size and setNumber the zero-based
        /// page index.
        /// </summary>
        public List<ObservationID> GetNTableItems(int n, int setNumber, string branchKey)
        {
            lock (locker)
            {
                // An empty table, even one with no rows for any branch, gives a truly empty list
                // rather than the "None" placeholder. Callers therefore see two different
                // "nothing" results.
                if (database.Table<ObservationID>().Count() == 0)
                {
                    return new List<ObservationID>();
                }
                // When branchKey has no more than n * setNumber rows, the result is a single
                // placeholder whose BranchKey is "None", never an empty list, so callers can tell
                // that no further pages exist.
                if (database.Table<ObservationID>().Where(o => o.BranchKey == branchKey).Count() <= n * setNumber)
                {
                    return new List<ObservationID>()
                    {
                        new ObservationID() { BranchKey = "None" }
                    };
                }
                // Rows are sorted newest ObservationID first and loaded into memory before
                // Skip/Take pages them. Example: n = 10, setNumber = 2 and 25 rows for the branch;
                // 25 > 20, so the first 20 are skipped and the last 5 are returned.
                return database.Table<ObservationID>().Where(o => o.BranchKey == branchKey).OrderByDescending(o => o.EYFSPupilObservation_ObservationID).ToList().Skip(setNumber * n).Take(n).ToList();
            }
        }

        // SAVE AND UPDATE
        public int SaveTableItem<T>(T item) where T : new()
        {
            lock (locker)
            {
                // Insert returns the number of rows added. Any exception is rethrown unchanged, so
                // failures such as a constraint violation reach the caller.
                try
                {
                    return database.Insert(item);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Update finds the row by the item's primary key and returns the number of rows changed.
        /// That number is 0 when no row has that key.
        /// </summary>
        public int UpdateTableItem<T>(T item) where T : new()
        {
            lock (locker)
            {
                return database.Update(item);
            }
        }

        /// <summary>
        /// id is the primary key value of the row to remove. Returns 0 when no such row exists.
        /// </summary>
        public int DeleteTableItem<T>(int id) where T : new()
        {
            lock (locker)
            {
                return database.Delete<T>(id);
            }
        }

        /// <summary>
        /// Removes the table and all its rows. Table&lt;T&gt; queries fail until
        /// CreateTable&lt;T&gt; is called again.
        /// </summary>
        public int DropTable<T>() where T : new()
        {
            lock (locker)
            {
                return database.DropTable<T>();
            }
        }

        /// <summary>
        /// The returned result tells whether the table was newly created or already existed and was
        /// migrated.
        /// </summary>
        public SQLite.CreateTableResult CreateTable<T>() where T : new()
        {
            lock (locker)
            {
                return database.CreateTable<T>();
            }
        }

        /// <summary>
        /// Runs without the lock, unlike the other methods. Returns null when no row has this
        /// ObservationID; otherwise returns the first matching row.
        /// </summary>
        public ObservationID GetObservationIDByObservationID(int id)
        {
            if (database.Table<ObservationID>().Where(oi => oi.EYFSPupilObservation_ObservationID == id).Count() == 0)
            {
                return null;
            }
            return database.Table<ObservationID>().Where(oi => oi.EYFSPupilObservation_ObservationID == id).First();
        }

        /// <summary>
        /// Both the ObservationID and the branch key must match. Returns null when the table is
        /// empty or nothing matches.
        /// </summary>
        public ObservationID GetObservationIDByIDAndBranchKey(int id, string branchKey)
        {
            lock (locker)
            {
                if (database.Table<ObservationID>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationID>().Where(oi => oi.EYFSPupilObservation_ObservationID == id && oi.BranchKey == branchKey);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Looks the observation up by ObID and returns null on an empty table or no match.
        /// </summary>
        public Observation GetObservationByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<Observation>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<Observation>().Where(o => o.ObID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Like GetObservationByObservationID, but the row must also belong to the given branch.
        /// </summary>
        public Observation GetObservationbyIDAndBranchKey(int id, string branchKey)
        {
            lock (locker)
            {
                if (database.Table<Observation>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<Observation>().Where(o => o.ObID == id && o.BranchKey == branchKey);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Looks details up by their own ObDetailID, not by the parent observation ID.
        /// </summary>
        public ObservationDetails GetObservationDetailByObservationDetailID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationDetails>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationDetails>().Where(o => o.ObDetailID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches. Callers must null-check, unlike
        /// the next-step, assessment and like lists, which come back empty.
        /// </summary>
        public List<ObservationDetails> GetAllObservationDetailByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationDetails>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationDetails>().Where(o => o.ObID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.ToList();
            }
        }

        /// <summary>
        /// Selects media by the detail they belong to. Like the details list above, it gives null
        /// when there are no matches.
        /// </summary>
        public List<ObservationMedia> GetAllObservationMediaByObservationDetailID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationMedia>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationMedia>().Where(o => o.ObDetailID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.ToList();
            }
        }

        /// <summary>
        /// Comments come back ordered by CommID, highest first, in an ObservableCollection ready
        /// for binding. An empty collection is returned when there are none.
        /// </summary>
        public ObservableCollection<ObservationComment> GetAllObservationCommentsByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationComment>().Count() == 0)
                {
                    return new ObservableCollection<ObservationComment>();
                }
                var query = database.Table<ObservationComment>().Where(oc => oc.CommObID == id);
                if (query.Count() == 0)
                {
                    return new ObservableCollection<ObservationComment>();
                }
                var ordered = query.OrderByDescending(oc => oc.CommID).ToList();
                ObservableCollection<ObservationComment> comments = new ObservableCollection<ObservationComment>();
                foreach (var o in ordered)
                {
                    comments.Add(o);
                }
                return comments;
            }
        }

        /// <summary>
        /// Looks a single comment up by CommID and returns null on no match.
        /// </summary>
        public ObservationComment GetObservationCommentByObservationCommentID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationComment>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationComment>().Where(o => o.CommID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Matches the thumbnail path exactly. If several media rows share a path, the first is
        /// returned.
        /// </summary>
        public ObservationMedia GetObservationMediaByObservationThumbPath(string thumbPath)
        {
            lock (locker)
            {
                if (database.Table<ObservationMedia>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationMedia>().Where(o => o.MediaThumbPath == thumbPath);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Looks a next step up by its own NSID and returns null when it is absent.
        /// </summary>
        public ObservationNextStep GetObservationNextStepByObservationNextStepID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationNextStep>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationNextStep>().Where(o => o.NSID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Selects by NSObID, the parent observation ID, and always returns a list, empty when
        /// nothing matches.
        /// </summary>
        public List<ObservationNextStep> GetAllObservationNextStepsByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationNextStep>().Count() == 0)
                {
                    return new List<ObservationNextStep>();
                }
                var query = database.Table<ObservationNextStep>().Where(ons => ons.NSObID == id);
                if (query.Count() == 0)
                {
                    return new List<ObservationNextStep>();
                }
                return query.ToList();
            }
        }

        /// <summary>
        /// Looks an assessment up by AssessID and returns null when it is absent.
        /// </summary>
        public ObservationAssessment GetObservationAssessmentByObservationAssessmentID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationAssessment>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationAssessment>().Where(o => o.AssessID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Selects by AssessObID and returns an empty list rather than null when nothing matches.
        /// </summary>
        public List<ObservationAssessment> GetAllObservationAssessmentsByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationAssessment>().Count() == 0)
                {
                    return new List<ObservationAssessment>();
                }
                var query = database.Table<ObservationAssessment>().Where(ons => ons.AssessObID == id);
                if (query.Count() == 0)
                {
                    return new List<ObservationAssessment>();
                }
                return query.ToList();
            }
        }

        /// <summary>
        /// Looks a like up by LikeID and returns null when it is absent.
        /// </summary>
        public ObservationLike GetObservationLikeByObservationLikeID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationLike>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationLike>().Where(o => o.LikeID == id);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Selects likes by ObsID. An empty list means the observation has no likes.
        /// </summary>
        public List<ObservationLike> GetAllObservationLikesByObservationID(int id)
        {
            lock (locker)
            {
                if (database.Table<ObservationLike>().Count() == 0)
                {
                    return new List<ObservationLike>();
                }
                var query = database.Table<ObservationLike>().Where(ons => ons.ObsID == id);
                if (query.Count() == 0)
                {
                    return new List<ObservationLike>();
                }
                return query.ToList();
            }
        }

        /// <summary>
        /// An empty Child table yields a new blank Child, while a non-empty table with no matching
        /// pupil and branch yields null. Callers need to handle both results.
        /// </summary>
        public Child GetChildByPupilIDAndBranchID(int pupilId, int branchId)
        {
            lock (locker)
            {
                if (database.Table<Child>().Count() == 0)
                {
                    return new Child();
                }
                var query = database.Table<Child>().Where(c => c.PupilID == pupilId && c.BranchID == branchId);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// A non-empty table with no matching PupilID makes First throw InvalidOperationException.
        /// An empty table returns a blank Child.
        /// </summary>
        public Child GetChildByPupilID(int pupilId)
        {
            lock (locker)
            {
                if (database.Table<Child>().Count() == 0)
                {
                    return new Child();
                }
                return database.Table<Child>().Where(c => c.PupilID == pupilId).First();
            }
        }

        /// <summary>
        /// Returns every pupil link for the observation, or an empty list when there are none.
        /// </summary>
        public List<ObservationPupil> GetChildrenByObservationID(int observationId)
        {
            lock (locker)
            {
                if (database.Table<ObservationPupil>().Count() == 0)
                {
                    return new List<ObservationPupil>();
                }
                return database.Table<ObservationPupil>().Where(c => c.ObsID == observationId).ToList();
            }
        }

        /// <summary>
        /// Matches one pupil link by both observation ID and pupil ID, returning null when it is
        /// absent.
        /// </summary>
        public ObservationPupil GetObservationPupilByObservationPupilID(int ObId, int PupilId)
        {
            lock (locker)
            {
                if (database.Table<ObservationPupil>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<ObservationPupil>().Where(o => o.ObsID == ObId && o.PupilID == PupilId);
                if (query.Count() == 0)
                {
                    return null;
                }
                return query.First();
            }
        }

        /// <summary>
        /// Runs while holding the lock and calls two other locked methods; this works because the
        /// lock is re-entrant. Each link is deleted by its LocalId through DeleteTableItem.
        /// </summary>
        public int DeleteObservationPupilByObservationID(int observationId)
        {
            lock (locker)
            {
                int numberDeleted = 0;
                var obsPupil = GetChildrenByObservationID(observationId);
                if (obsPupil.Count > 0)
                {
                    foreach (var pupil in obsPupil)
                    {
                        DeleteTableItem<ObservationPupil>(pupil.LocalId);
                        // Counts one per delete call, not the row count that DeleteTableItem
                        // returns.
                        numberDeleted++;
                    }
                }

                return numberDeleted;
            }
        }

        /// <summary>
        /// Returns "No name found" only when the table is empty. A missing PupilID in a non-empty
        /// table makes First throw. Otherwise the result is first name, a space, then last name,
        /// e.g. "Ann Lee".
        /// </summary>
        public string GetChildNameByChildID(int id)
        {
            lock (locker)
            {
                if (database.Table<Child>().Count() == 0)
                {
                    return "No name found";
                }
                var child = database.Table<Child>().Where(c => c.PupilID == id).First();
                return child.PupilFirstName + " " + child.PupilLastName;
            }
        }

        /// <summary>
        /// The reverse of GetChildByPupilIDAndBranchID: an empty table gives null, while no name
        /// match gives a new blank Child.
        /// </summary>
        public Child GetChildByChildName(string firstName, string lastName)
        {
            lock (locker)
            {
                if (database.Table<Child>().Count() == 0)
                {
                    return null;
                }
                var query = database.Table<Child>().Where(c => c.PupilFirstName == firstName && c.PupilLastName == lastName);
                if (query.Count() == 0)
                {
                    return new Child();
                }
                return query.First();
            }
        }

        /// <summary>
        /// Returns null for an empty table, but First throws when no branch has this key.
        /// </summary>
        public Branch GetBranchByBranchKey(string branchKey)
        {
            lock (locker)
            {
                if (database.Table<Branch>().Count() == 0)
                {
                    return null;
                }
                return database.Table<Branch>().Where(b => b.BranchKey == branchKey).First();
            }
        }

        /// <summary>
        /// Same pattern as GetBranchByBranchKey: null when the table is empty, and an exception
        /// when the ID is not found.
        /// </summary>
        public Branch GetBranchByBranchId(int branchId)
        {
            lock (locker)
            {
                if (database.Table<Branch>().Count() == 0)
                {
                    return null;
                }
                return database.Table<Branch>().Where(b => b.BranchID == branchId).First();
            }
        }

        /// <summary>
        /// Filters unfinished media by the IsVideo flag, so false returns the images. Returns an
        /// empty list when nothing is stored.
        /// </summary>
        public List<UnObservationImage> GetAllUnfinishedMediaOfType(bool isVideo)
        {
            lock (locker)
            {
                if (database.Table<UnObservationImage>().Count() == 0)
                {
                    return new List<UnObservationImage>();
                }
                return database.Table<UnObservationImage>().Where(ui => ui.IsVideo == isVideo).ToList();
            }
        }
    }
}
