/*
 * Sits between callers and two stores: the remote API, reached through WebClient, and the local
 * SQLite database at App.ObservationDatabase. Most methods follow one path: call an endpoint, test
 * the raw string with IsErrorInResponse, parse the JSON with Newtonsoft, then write rows locally
 * or return a status string ("SUCCESS", "Success", "ERROR" or the server's error text). Login
 * state is kept in Xamarin.Essentials Preferences and SecureStorage, and PackageError reads it
 * back for error reports. Observation sync runs in stages: ID syncs record which observations
 * exist and whether they are downloaded, then GetUpdatedObservations pulls full content and flags
 * each one downloaded.
 */
using WelriVia.Models;
using WelriVia.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System.IO;
using WelriVia.Interfaces;
using Newtonsoft.Json;
using WelriVia.Helpers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using WelriVia.Media;

namespace WelriVia.Services
{
    /// <summary>
    /// This class acts as a service layer between the view models and database layer<br>
    /// It provides logic for pulling data from the api, storing data from the api and requests specific data from the local sqlite db
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Shared client used by most calls here; PostObservation and ConvertFileToMp3 create their
        /// own WebClient instead.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Supplies the media directory and the file write used when thumbnails are saved in
        /// GetThumbnailForMedia.
        /// </summary>
        private CameraGalleryHelper mediaHelper;
        private NavigationService navigationService;

        /// <summary>
        /// This class constructor initalies the environment with an instance of a WebClient and MediaHelper
        /// </summary>
        public DatabaseService()
        {
            client = new WebClient();
            mediaHelper = new CameraGalleryHelper();
            navigationService = new NavigationService();
        }

        /// <summary>
        /// Gets the users access token from the online api based on the credentials provided
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> GetAccessToken(string email, string password)
        {
            // The client returns a list of strings. On success, entries 0 to 3 are token, type,
            // expiry and refresh. On failure, entry 0 is "ERROR" and entry 1 carries the message,
            // which is returned as-is, so callers must compare the result with "SUCCESS".
            var accessTokenResponse = await client.GetAccessToken(email, password);

            //if the first element in the list is error, it means the user has an error, very rare
            if (accessTokenResponse[0] == "ERROR")
            {
                return accessTokenResponse[1];
            }

            // The four values go under the preference keys "token", "type", "tokenExpiry" and
            // "refresh"; PackageError later reports only whether "token" is present, never its
            // value.
            Preferences.Set("token", accessTokenResponse[0]);
            Preferences.Set("type", accessTokenResponse[1]);
            Preferences.Set("tokenExpiry", accessTokenResponse[2]);
            Preferences.Set("refresh", accessTokenResponse[3]);
            return "SUCCESS";
        }

        /// <summary>
        /// This class gets the latest users details from the online database
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> GetUserDetails(string email, string password)
        {
            // The email and password are not part of this request; they are only stored locally
            // further down.
            var result = await client.GetItems("/login");
            // Error text is passed back unchanged so the caller can show or inspect the "ERROR..."
            // string.
            if (IsErrorInResponse(result))
            {
                return result;
            }
            // The four user fields are read straight from the top-level JSON object and converted
            // with ToString.
            var jsonObj = (JObject)JsonConvert.DeserializeObject(result);

            UserShortDetails user = new UserShortDetails
            {
                UserGUID = jsonObj["UserGUID"].ToString(),
                UserFirstName = jsonObj["UserFirstName"].ToString(),
                UserLastName = jsonObj["UserLastName"].ToString(),
                UserTitle = jsonObj["UserTitle"].ToString(),
                PinCode = null,
                Email = email
            };

            // The password for automatic sign-in is kept in the device's secure storage, not in
            // the database; the row's Password stays empty.
            await SecureStorage.SetAsync("password", password);

            //update current user guid
            Preferences.Set("CurrentGUID", user.UserGUID);

            // Only the first row of the user table is treated as the local user. With no row, the
            // table is dropped and recreated so it holds exactly this user. Otherwise the existing
            // row is overwritten field by field and updated, keeping its local identity.
            var localUser = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
            if (localUser == null)
            {
                App.ObservationDatabase.DropTable<UserShortDetails>();
                App.ObservationDatabase.CreateTable<UserShortDetails>();
                App.ObservationDatabase.SaveTableItem(user);

                return "SUCCESS";
            }

            localUser.UserFirstName = user.UserFirstName;
            localUser.UserLastName = user.UserLastName;
            localUser.UserGUID = user.UserGUID;
            localUser.UserTitle = user.UserTitle;
            localUser.Email = user.Email;
            localUser.Password = user.Password;

            App.ObservationDatabase.UpdateTableItem(localUser);
            return "SUCCESS";
        }

        /// <summary>
        /// This class gets the latest observation activity for the users children and marks the observations appropriately for syncing
        /// </summary>
        /// <param name="branchKey"></param>
        /// <param name="deviceDate"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async Task<string> GetLatestObservationActivity(string branchKey, DateTime deviceDate, string userGuid)
        {
            // The query string carries deviceDate through DateTime.ToString(), so its text follows
            // the current culture's default date and time format.
            var result = await client.GetItems("/getobservationactivity" + "?BranchKey=" + branchKey + "&DeviceDate=" + deviceDate.ToString() + "&UserGuid=" + userGuid);
            if (IsErrorInResponse(result))
            {
                return result;
            }
            var jsonObj = (JObject)JsonConvert.DeserializeObject(result);
            var obsActivity = jsonObj["ObservationActivity"].ToObject<List<ObservationActivity>>();

            // Each activity entry becomes a fresh ObservationID row with Downloaded set to false,
            // so the next content fetch treats that observation as needing download.
            foreach (var activity in obsActivity)
            {
                var existing = App.ObservationDatabase.GetObservationIDByIDAndBranchKey(activity.ObservationActivity_ObservationID, branchKey);
                var newObservation = new ObservationID();
                newObservation.BranchKey = branchKey;
                newObservation.EYFSPupilObservation_ObservationID = activity.ObservationActivity_ObservationID;
                newObservation.EYFSPupilObservation_PupilID = activity.ParentPupil_PupilID;
                newObservation.Downloaded = false;

                // When no local row exists for this ID and branch, the new row is simply inserted
                // and the rest of the loop body is skipped.
                if (existing == null)
                {
                    App.ObservationDatabase.SaveTableItem(newObservation);
                    continue;
                }

                // The replacement row keeps the date values of the row it replaces, because only
                // the IDs are taken from the activity feed.
                newObservation.EYFSObservation_Date = existing.EYFSObservation_Date;
                newObservation.Date = existing.Date;

                //replace local observation
                App.ObservationDatabase.DeleteTableItem<ObservationID>(existing.LocalID);
                // The old row is deleted by LocalID before the new one is saved, so a single row
                // per observation and branch remains.
                App.ObservationDatabase.SaveTableItem(newObservation);

                //delete existing obs  details if it exists
                var existingDetails = App.ObservationDatabase.GetAllObservationDetailByObservationID(existing.EYFSPupilObservation_ObservationID);
                if (existingDetails != null)
                {
                    foreach (var detail in existingDetails)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationDetails>(detail.LocalID);
                    }
                }
            }
            // Records the sync time on the first ConfigModel row, which must already exist for
            // this update to succeed.
            ConfigModel localConfig = App.ObservationDatabase.GetFirstTableItem<ConfigModel>();
            localConfig.LastUpdatedDate = DateTime.Now;
            App.ObservationDatabase.UpdateTableItem(localConfig);

            return "SUCCESS";
        }

        /// <summary>
        /// Downloads the portal configuration and stores it in the static ConfigKey members. A
        /// request error is logged through ErrorHelper and its text returned; otherwise the result
        /// is "Success" in mixed case, unlike the "SUCCESS" used elsewhere.
        /// </summary>
        public async Task<string> GetConfigKeys(string branchKey)
        {
            var result = await client.GetItems("/getconfigkeysforparentportal" + "?BranchKey=" + branchKey);
            if (IsErrorInResponse(result))
            {
                ErrorHelper.PostError("Error collecting Configuration Values: " + result.ToString());
                return result;
            }
            var jsonObj = (JObject)JsonConvert.DeserializeObject(result);
            var config = jsonObj["ConfigKeys"].ToObject<List<ConfigKeyDownloaded>>();

            // Any exception from StoreConfigKeys, such as one raised when an expected key is
            // absent, is logged and swallowed. Keys assigned before the failure keep their new
            // values.
            try
            {
                //store config values
                this.StoreConfigKeys(config);
            }
            catch (Exception ex)
            {
                ErrorHelper.PostError("Error storing Configuration Values: " + ex.Message.ToString());
            }

            return "Success";
        }

        /// <summary>
        /// Gets the parent to user relationships from the online api
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetParentPupilInfo()
        {
            // Children, branches and parent-child links are each replaced wholesale through
            // SaveListToDatabase, so the local tables mirror this response.
            var result = await client.GetItems("/parentpupil");

            if (IsErrorInResponse(result))
            {
                return result;
            }
            var jsonObj = (JObject)JsonConvert.DeserializeObject(result);

            var responseChildList = jsonObj["Pupils"].ToObject<List<Child>>();
            var branches = jsonObj["Branches"].ToObject<List<Branch>>();
            var parentChildList = jsonObj["ParentPupil"].ToObject<List<ParentChild>>();
            // Children are sorted by last name before saving, so their insertion order follows
            // surname.
            var childList = responseChildList.OrderBy(o => o.PupilLastName).ToList();
            this.SaveListToDatabase<Child>(childList);
            this.SaveListToDatabase<Branch>(branches);
            this.SaveListToDatabase<ParentChild>(parentChildList);


            return "SUCCESS";
        }

        /// <summary>
        /// Rebuilds the ObservationID table from the server's full list for the user and branch,
        /// while keeping any Downloaded flag already recorded locally.
        /// </summary>
        public async Task<string> GetAllObservationIDsForUser(string userID, string branchKey)
        {
            var result = await client.GetItems("/getallobservationidsforuser" + "?BranchKey=" + branchKey + "&UserGuid=" + userID);
            if (IsErrorInResponse(result))
            {
                return result;
            }

            var jsonObj = (JObject)JsonConvert.DeserializeObject(result);
            try
            {
                // Local rows are read before the table is dropped, because they are the only
                // source of the existing Downloaded flags.
                List<ObservationID> responseObs = jsonObj["ObservationIDs"].ToObject<List<ObservationID>>();
                //check local to see if there is any downloaded status
                List<ObservationID> localObs = App.ObservationDatabase.GetAllTableItems<ObservationID>();

                // From here on, the table holds only what the loop below saves.
                App.ObservationDatabase.DropTable<ObservationID>();
                App.ObservationDatabase.CreateTable<ObservationID>();

                // Entries with a null EYFSObservation_Date are never saved, so they are absent
                // from the rebuilt table.
                foreach (ObservationID observationId in responseObs)
                {
    
                    //parse observation date
                    if (observationId.EYFSObservation_Date != null)
                    {
                        try
                        {
                            // The date text must match "MM/dd/yyyy HH:mm:ss" exactly: month first,
                            // 24-hour clock. A parse failure is logged, and only that entry is
                            // skipped.
                            observationId.Date = DateTime.ParseExact(observationId.EYFSObservation_Date, "MM/dd/yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-GB"));
                            observationId.BranchKey = branchKey;
                            // Downloaded is copied from a local row with the same branch and
                            // observation ID, or set to false when there is none, so re-listing
                            // does not force a re-download.
                            var downloaded = localObs.Where(si => si.BranchKey == branchKey).Where(si => si.EYFSPupilObservation_ObservationID == observationId.EYFSPupilObservation_ObservationID);
                            observationId.Downloaded = downloaded.Count() == 0 ? false : downloaded.FirstOrDefault().Downloaded;
                            App.ObservationDatabase.SaveTableItem(observationId);
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.PostError("Error collecting observation id: " + "[" + observationId.ToString() + "] " + ex.Message.ToString());
                        }
                    }
                }

                return "Success";
            }
            catch (Exception ex)
            {
                // Reached when the list itself cannot be read or a database call throws; the
                // result is "ERROR". Because the drop comes first, the table may already be empty
                // at that point.
                ErrorHelper.PostError("Error collecting observations: " + ex.Message.ToString());
                return "ERROR";
            }
        }

                /// <summary>
                /// Posts a like. Like DeleteComment, ForgottenPassword and RemoveAccount, it passes
                /// the server's "ERROR..." text back or returns "Success", and it ignores any other
                /// response body.
                /// </summary>
                public async Task<string> PostLike(Dictionary<string, object> parameters)
                {
                    var result = await client.PostItems("/obslike", parameters);
                  
                    if (IsErrorInResponse(result))
                    {
                        return result;
                    }
                    return "Success";
                }

        /// <summary>
        /// Posts the parameters to the comment-deletion endpoint and returns the error text or
        /// "Success".
        /// </summary>
        public async Task<string> DeleteComment(Dictionary<string, object> parameters)
        {
            var result = await client.PostItems("/deletemyvoice", parameters);

            if (IsErrorInResponse(result))
            {
                return result;
            }
            return "Success";
        }

        /// <summary>
        /// Sends the forgotten-password request; only an "ERROR" prefix in the response is treated
        /// as failure.
        /// </summary>
        public async Task<string> ForgottenPassword(Dictionary<string, object> parameters)
        {
            var result = await client.PostItems("/forgottenpassword", parameters);

            if (IsErrorInResponse(result))
            {
                return result;
            }
            return "Success";
        }

        /// <summary>
        /// Sends an observation to the api based on the observation JSON payload and media contained within
        /// </summary>
        /// <param name="request"></param>
        /// <param name="media"></param>
        /// <returns></returns>
        public async Task<string> PostObservation(string request, List<ObservationImage> media)
        {
            // Builds a multipart body. The JSON payload comes first as part "jsonContent", then
            // each media file, then, for items whose TypeId is not 2, a JPEG thumbnail built from
            // the ThumbSource bytes.
            var newClient = new WebClient();
            // The boundary is eight dashes followed by the current tick count in hex, so it
            // differs from call to call.
            var fileUploadBoundary = "--------" + DateTime.Now.Ticks.ToString("x");

            // Disposing the multipart content after the post also disposes every part added to it,
            // including the file streams opened by GetStreamContent.
            using (var content = new MultipartFormDataContent(fileUploadBoundary))
            {
                //1. Attach our JSON String
                var stringContent = new StringContent(request, System.Text.Encoding.UTF8, "application/json");
                content.Add(stringContent, "jsonContent", "jsonContent.json");

                if (media != null)
                {
                    //2. Attach our multimedia
                    foreach (var mediaObj in media)
                    {
                        //our media
                        var mediaContent = GetStreamContent(mediaObj.Source, mediaObj.TypeId);
                        content.Add(mediaContent);

                        if (mediaObj.TypeId != 2)
                        {
                            //our thumbnail
                            var thumbFileName = "thumb_" + Path.GetFileName(mediaObj.Source);
                            var streamContent = new StreamContent(new MemoryStream(mediaObj.ThumbSource));
                            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                            {
                                Name = Path.GetFileNameWithoutExtension(thumbFileName),
                                FileName = Path.GetFileNameWithoutExtension(thumbFileName) + ".jpg",
                            };

                            streamContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
                            content.Add(streamContent);
                        }
                    }
                }

                //post the observation
                try
                {
                    var returnValue = await newClient.PostObservation(content);
                    return returnValue;
                }
                catch (Exception e)
                {
                    // The exception is rethrown as a plain Exception carrying only the message, so
                    // callers see the text but not the original exception type.
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// This mehod posts a MyVoice post with its media attachments to the api server
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async Task<int> PostMyVoice(Dictionary<string, object> parameters)
        {
            try
            {
                // The client's integer result is returned as-is. Any exception is mapped to 0, so
                // a 0 here covers both a failed call and a zero result.
                var result = await client.PostVoiceItems("/myvoicev2", parameters);
      

                if (result == 0)
                {
                    return 0;
                }

                return result;
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Sends the base64 file and its extension as indented JSON, then returns the "MP3Base64"
        /// field of the reply as a string.
        /// </summary>
        public async Task<string> ConvertFileToMp3(string base64Str, string fileType)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["FileBase64"] = base64Str;
            data["FileExt"] = fileType;

            // This local WebClient hides the shared field for the rest of the method.
            var client = new WebClient();
            var payload = JsonConvert.SerializeObject(data, Formatting.Indented);

            var response = await client.ConvertFileToMp3(payload);
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(response);

            return jsonObj["MP3Base64"].ToObject<string>();
        }


        /// <summary>
        /// Returns true only when the first five characters are exactly "ERROR", case-sensitive.
        /// "ERROR: timeout" gives true and "Error" gives false. Strings shorter than five
        /// characters, or null, throw inside the try and give false.
        /// </summary>
        public bool IsErrorInResponse(string stringToCheck)
        {
            try
            {
                string subStr = stringToCheck.Substring(0, 5);
                if (subStr == "ERROR")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches full content for the listed observations of one pupil and hands the JSON to
        /// DeleteAllDownloadedObsAndSaveNew. An empty list returns "No obs to get" without a
        /// request. Any exception is logged and turned into "ERROR".
        /// </summary>
        public async Task<string> GetUpdatedObservations(List<int> observationIds, string branchKey, int pupilId)
        {
            try
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                string observationsStr = "";
                if (observationIds.Count == 0)
                {
                    return "No obs to get";
                }

                // Joins the IDs with commas; for IDs 12, 15 and 20 this builds "12,15,20," before
                // the trim below.
                foreach (var obs in observationIds)
                {
                    observationsStr += obs.ToString() + ",";
                }

                if (observationsStr.Length > 0)
                {
                    // Drops the trailing comma, turning "12,15,20," into "12,15,20".
                    observationsStr = observationsStr.Remove(observationsStr.Length - 1);
                    data["Observations"] = observationsStr;

                    // The ID list travels in the posted body, while the branch and pupil go in the
                    // query string.
                    var result = await client.PostToGetItems("/getupdatedobservations" + "?BranchKey=" + branchKey + "&PupilID=" + pupilId.ToString(), data);

                    if (this.IsErrorInResponse(result))
                    {
                        return result;
                    }

                    var jsonObj = (JObject)JsonConvert.DeserializeObject(result);

                    // Saving is awaited before SUCCESS is returned, so callers see the new rows
                    // once the task completes.
                    await DeleteAllDownloadedObsAndSaveNew(jsonObj, pupilId, branchKey);

                    return "SUCCESS";
                }

                ErrorHelper.PostError("No Updated Observations to collect");
                return "SUCCESS";

            }
            catch (Exception ex)
            {
                ErrorHelper.PostError("Error getting updated observations [Database Service]: " + ex.Message.ToString());
                return "ERROR";
            }
        }

        /// <summary>
        /// Creates a new register request to the api server
        /// </summary>
        /// <param name="reg"></param>
        /// <returns></returns>
        public async Task<string> RegisterUser(RegistrationModel reg)
        {
            // Maps the registration model onto the field names the API expects, including the
            // plain password.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["RegCode"] = reg.UniqueCode;
            data["PupilDOB"] = reg.DateOfBirth;
            data["Title"] = reg.Title;
            data["FirstName"] = reg.FirstName;
            data["LastName"] = reg.LastName;
            data["EmailAddress"] = reg.Email;
            data["TelNo"] = reg.PhoneNumber;
            data["Password"] = reg.Password;

            try
            {
                // The raw server response is returned without the ERROR-prefix check. An exception
                // yields "Error", which IsErrorInResponse does not flag because of its casing.
                var result = await client.PostItems("/registration", data);
                return result;
            }
            catch (Exception ex)
            {
                return "Error";
            }
        }



        /// <summary>
        /// Opens the file through the platform IMediaMetadata service and wraps it as a form-data
        /// part. For "IMG_01.jpg" the part name is "IMG_01" and the file name stays "IMG_01.jpg".
        /// The stream passes to the StreamContent and is disposed with it.
        /// </summary>
        private StreamContent GetStreamContent(string path, int typeID)
        {
            var fileStream = DependencyService.Get<IMediaMetadata>().GetFileStream(path);
            var streamContent = new StreamContent(fileStream);
            var mediaType = typeID == 1 ? "image/jpeg" : "video/mp4";
            var fileName = System.IO.Path.GetFileName(path);
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = Path.GetFileNameWithoutExtension(fileName),
                FileName = fileName
            };
            streamContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            return streamContent;
        }

        /// <summary>
        /// Drops and recreates the table for T before inserting, so the table ends up holding
        /// exactly the given items; an empty list leaves it empty.
        /// </summary>
        private void SaveListToDatabase<T>(List<T> listOfItems) where T : new()
        {
            App.ObservationDatabase.DropTable<T>();
            App.ObservationDatabase.CreateTable<T>();

            foreach (T item in listOfItems)
            {
                App.ObservationDatabase.SaveTableItem(item);
            }
        }

        private void UpdateListToDatabase<T>(List<T> listOfItems) where T : new()
        {
            foreach (T item in listOfItems)
            {
                App.ObservationDatabase.UpdateTableItem(item);
            }
        }

        /// <summary>
        /// Reads eight parallel arrays from the response and links them by observation ID. For each
        /// observation, it replaces the local observation and its details, media, comments, next
        /// steps, assessments, likes and pupil links, deleting any row with the same server key
        /// before saving the downloaded one. It then flags the observation downloaded.
        /// </summary>
        private async Task DeleteAllDownloadedObsAndSaveNew(JObject jsonData, int pupilId, string branchKey)
        {
            var obs = jsonData["ObsTable"].ToObject<List<Observation>>();
            var details = jsonData["ObsDetailTable"].ToObject<List<ObservationDetails>>();
            var media = jsonData["ObsPhotoTable"].ToObject<List<ObservationMedia>>();
            var comments = jsonData["ObsCommentTable"].ToObject<List<ObservationComment>>();
            var nextsteps = jsonData["ObsNextStepTable"].ToObject<List<ObservationNextStep>>();
            var assessments = jsonData["ObsAssessmentTable"].ToObject<List<ObservationAssessment>>();
            var likes = jsonData["ObsLikeTable"].ToObject<List<ObservationLike>>();
            var obsPupil = jsonData["ObsPupilTable"].ToObject<List<ObservationPupil>>();
            ObservationPupil newObsPupil = new ObservationPupil();

            foreach (var observation in obs)
            {
                observation.BranchKey = branchKey;
                
                // Observations are matched on ObID together with the branch; the child rows below
                // are matched on their own server IDs alone.
                var oldEntry = App.ObservationDatabase.GetObservationbyIDAndBranchKey(observation.ObID, branchKey);
                if (oldEntry != null)
                {
                    App.ObservationDatabase.DeleteTableItem<Observation>(oldEntry.LocalId);
                }
                // Every saved observation and detail is stamped with the pupil the request was
                // made for.
                observation.PupilId = pupilId;
                App.ObservationDatabase.SaveTableItem(observation);

                foreach (var detail in details.Where(d => d.ObID == observation.ObID).ToList())
                {
                    // Media rows belong to details rather than observations, so they are filtered
                    // by ObDetailID.
                    var mediaDetails = media.Where(m => m.ObDetailID == detail.ObDetailID).ToList();

                    var oldDetailEntry = App.ObservationDatabase.GetObservationDetailByObservationDetailID(detail.ObDetailID);
                    if (oldDetailEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationDetails>(oldDetailEntry.LocalID);
                    }

                    detail.PupilId = pupilId;
                    App.ObservationDatabase.SaveTableItem(detail);

                    foreach (var media_ in mediaDetails)
                    {
                        try
                        {
                            // Media rows are matched on their thumbnail path, and any existing row
                            // with that path is removed first.
                            var mediaEntry = App.ObservationDatabase.GetObservationMediaByObservationThumbPath(media_.MediaThumbPath);
                            if (mediaEntry != null)
                            {
                                App.ObservationDatabase.DeleteTableItem<ObservationMedia>(mediaEntry.LocalID);
                            }

                            //don't need to store this thumbnail as the source is the thumbnail
                            if (media_.MediaTypeID == 2)
                            {
                                // A type 2 item stores no separate thumbnail file.
                                media_.MediaThumbSource = null;
                            }
                            else
                            {
                                // If the download returns "Error", this media item is skipped. Its
                                // earlier row has already been deleted, so it stays absent locally
                                // until a later sync.
                                var newThumbnailLocation = await GetThumbnailForMedia(branchKey,media_.MediaThumbPath);
                               
                                if (newThumbnailLocation == "Error")
                                {
                                    continue;
                                }
                                media_.MediaThumbSource = newThumbnailLocation;

                            }

                            // Checked again before saving, so one thumbnail path never produces
                            // two rows.
                            if (App.ObservationDatabase.GetObservationMediaByObservationThumbPath(media_.MediaThumbPath) == null)
                            {
                                App.ObservationDatabase.SaveTableItem(media_);
                            }
                        }
                        catch (Exception ex)
                        {
                            //if we catch an exception we ignore, this means the media is still being uploaded and still in pending before it is processed
                        }

                    }

                }

                // Comments are saved in descending CommID order, highest ID first.
                var commentsSort = comments.Where(c => c.CommObID == observation.ObID).OrderByDescending(c => c.CommID).ToList();
                foreach (var comment in commentsSort)
                {
                    var commentEntry = App.ObservationDatabase.GetObservationCommentByObservationCommentID(comment.CommID);
                    if (commentEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationComment>(commentEntry.LocalID);
                    }
                    App.ObservationDatabase.SaveTableItem(comment);
                }

                foreach (var nextstep in nextsteps.Where(n => n.NSObID == observation.ObID))
                {
                    // Next steps arriving without a completion date are given the current time
                    // before saving.
                    if (nextstep.NSCompleteDate == null)
                    {
                        nextstep.NSCompleteDate = DateTime.Now;
                    }
                    var nextstepsEntry = App.ObservationDatabase.GetObservationNextStepByObservationNextStepID(nextstep.NSID);

                    if (nextstepsEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationNextStep>(nextstepsEntry.LocalID);
                    }
                    App.ObservationDatabase.SaveTableItem(nextstep);
                }

                foreach (var assessment in assessments.Where(a => a.AssessObID == observation.ObID))
                {
                    var assessmentEntry = App.ObservationDatabase.GetObservationAssessmentByObservationAssessmentID(assessment.AssessID);
                    if (assessmentEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationAssessment>(assessmentEntry.LocalID);
                    }
                    App.ObservationDatabase.SaveTableItem(assessment);
                }

                // All local likes for the observation are removed first, so likes withdrawn on the
                // server also disappear locally before the downloaded set is saved.
                var likesToDelete = App.ObservationDatabase.GetAllObservationLikesByObservationID(observation.ObID);

                if (likesToDelete != null)
                {
                    foreach (var like in likesToDelete)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationLike>(like.LocalID);
                    }
                }

                foreach (var like in likes.Where(l => l.ObsID == observation.ObID))
                {
                    var likeEntry = App.ObservationDatabase.GetObservationLikeByObservationLikeID(like.LikeID);
                    if (likeEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationLike>(likeEntry.LocalID);
                    }
                    App.ObservationDatabase.SaveTableItem(like);
                }

                foreach (var obspupil in obsPupil.Where(p => p.ObsID == observation.ObID))
                {
                    // Pupil links are matched on the observation and pupil pair, not on a single
                    // ID.
                    var obspupilEntry = App.ObservationDatabase.GetObservationPupilByObservationPupilID(obspupil.ObsID,obspupil.PupilID);
                    if (obspupilEntry != null)
                    {
                        App.ObservationDatabase.DeleteTableItem<ObservationPupil>(obspupilEntry.LocalId);
                    }
                    App.ObservationDatabase.SaveTableItem(obspupil);
                }
                //Finally we need to update the local model to show that this observation has been downloaded

                var obsID = App.ObservationDatabase.GetObservationIDByObservationID(observation.ObID);
                // Requires an ObservationID row for this ObID, created by the earlier ID sync; it
                // is looked up by ObID alone, without the branch.
                obsID.Downloaded = true;
                App.ObservationDatabase.UpdateTableItem(obsID);
            }

        }


        /// <summary>
        /// Downloads one thumbnail into the media directory and returns its full path, or the
        /// string "Error" on any failure, which DeleteAllDownloadedObsAndSaveNew tests for.
        /// </summary>
        public async Task<string> GetThumbnailForMedia(string branchKey, string mediaThumbPath)
        {

            try
            {
                var path = mediaHelper.GetMediaDirectory();
                if (!Directory.Exists(path))
                {
                    // Creates the media directory on first use so the file write below has a
                    // target.
                    Directory.CreateDirectory(path);
                }

                var newPath = Path.Combine(path, mediaThumbPath);
                // A name such as "../x.jpg" resolves outside the media directory and is rejected
                // before any request. A rooted name is rejected too, because Path.Combine then
                // returns that rooted path unchanged.
                if (!IsPathWithinDirectory(path, newPath))
                {
                    return "Error";
                }

                var posttObject = new Dictionary<string, object>() 
                { { "BranchKey", branchKey }, { "FileName", mediaThumbPath } };

                var result = await client.PostToGetItems("/getthumbnailnew", posttObject);
                if (this.IsErrorInResponse(result))
                {
                    return "Error";
                }

                var jsonObj = (JObject)JsonConvert.DeserializeObject(result);
                // Newtonsoft converts the base64 text in "Thumbnail" into the byte array written
                // below.
                byte[] thumbnail = jsonObj["Thumbnail"].ToObject<byte[]>();

                if (System.IO.File.Exists(newPath))
                {
                    // Any file already at the path is deleted so the write starts from an empty
                    // file.
                    System.IO.File.Delete(newPath);
                }


                mediaHelper.Write(newPath, thumbnail, 0, thumbnail.Length);
                return newPath;

            }
            catch (Exception ex)
            {
                return "Error";
            }
        }


        /// <summary>
        /// Both paths are normalised with GetFullPath, and the base gets a trailing separator
        /// before the ordinal prefix test. With base "/data/media", "/data/media/a.jpg" passes,
        /// while "/data/media2/a.jpg" fails because the prefix compared is "/data/media/".
        /// </summary>
        private static bool IsPathWithinDirectory(string baseDirectory, string candidatePath)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(candidatePath);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        public async Task<string> PostError(string stackTrace)
        {
            try
            {
                // The stack trace is wrapped with device and session details by PackageError. Any
                // exception while packaging or posting gives "ERROR".
                var postError = PackageError(stackTrace);

                var result = await client.PostError(postError);

                return result;
            }
            catch (Exception ex)
            {
                return "ERROR";
            }
        }

        
        /// <summary>
        /// Builds the daily wellbeing summary for one pupil and date. Each section is mapped into
        /// display items that carry a maximum width, and any failure surfaces as an exception with
        /// the message "ERROR".
        /// </summary>
        public async Task<WellbeingModel> GetWellbeingModel(string branchKey, string date, int pupilID)
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Width in device-independent units minus 10: 1080 pixels at density 2.75 gives 392.7,
            // truncated to 392, then 382.
            var screenWidth = displayInfo.Width / displayInfo.Density;
            int ScreenWidth = (int)screenWidth - 10;

            try
            {

                // The response is not checked for the ERROR prefix; an error string fails JSON
                // parsing and ends in the outer catch.
                var result = await client.GetItems("/GetParentPortalWellbeingDailySummary" + "?BranchKey=" + branchKey + "&FetchDate=" + date + "&PupilID=" + pupilID.ToString());

                var jsonObj = (JObject)JsonConvert.DeserializeObject(result);



                var Attendance = JsonConvert.DeserializeObject<List<Attendance>>(jsonObj["Attendance"].ToString());

                // "Toileting" is an array whose first element holds the "Toilet" and
                // "ToiletStatus" lists; statuses are joined to entries by detail ID.
                var Toileting = JsonConvert.DeserializeObject<List<Toileting>>(jsonObj["Toileting"][0]["Toilet"].ToString());
                var displayToileting = new List<DisplayToileting>();
                var ToiletingStatus = JsonConvert.DeserializeObject<List<ToiletingStatus>>(jsonObj["Toileting"][0]["ToiletStatus"].ToString());
                foreach (var toilet in Toileting)
                {


                    // Each toilet entry needs a matching status row; without one, status is null
                    // and the exception that follows ends the whole call in the outer catch.
                    var status = ToiletingStatus.Where(t => t.ToiletingDetails_ID == toilet.Toileting_DetailID).FirstOrDefault();
                    var item = new DisplayToileting()
                    {
                        Comment = toilet.Toileting_Comment,
                        Status = status.Status,
                        Time = toilet.Toileting_Time,
                        ScreenMaxWidth = ScreenWidth
                    };
                    displayToileting.Add(item);
                }


                var Bottlefeed = JsonConvert.DeserializeObject<List<BottleFeeds>>(jsonObj["BottleFeed"].ToString());
                var displayBottle = new List<DisplayBottleFeeds>();
                foreach (var bottleFeed in Bottlefeed)
                {
                    var item = new DisplayBottleFeeds()
                    {
                        Amount = bottleFeed.BottleFeed_AmountGiven,
                        Comment = bottleFeed.BottleFeed_Comment,
                        Time = bottleFeed.BottleFeed_Time,
                        ScreenMaxWidth = ScreenWidth
                    };
                    displayBottle.Add(item);
                }



                var Sleeping = JsonConvert.DeserializeObject<List<Sleeping>>(jsonObj["Sleeping"].ToString());
                var displaySleeping = new List<DisplaySleeping>();
                foreach (var sleep in Sleeping)
                {
                    var item = new DisplaySleeping()
                    {
                        EndTime = sleep.Sleeping_EndTime,
                        SleepComment = sleep.Sleeping_Comment,
                        StartTime = sleep.Sleeping_StartTime,
                        ScreenMaxWidth = ScreenWidth
                    };
                    displaySleeping.Add(item);
                }

                var Accident = JsonConvert.DeserializeObject<List<Accidents>>(jsonObj["Accident"].ToString());
                var displayAccident = new List<DisplayAccident>();
                foreach (var accident in Accident)
                {
                    var item = new DisplayAccident()
                    {
                        Comment = accident.Accident_Comment,
                        Details = accident.Accident_Detail,
                        Time = accident.Accident_Time,
                        Treatment = accident.Accident_Treatment,
                        ScreenMaxWidth = ScreenWidth
                    };
                    displayAccident.Add(item);
                }

                var Medication = JsonConvert.DeserializeObject<List<Medication>>(jsonObj["Medication"].ToString());
                var displayMeds = new List<DisplayMedications>();
                foreach (var meds in Medication)
                {
                    var item = new DisplayMedications()
                    {
                        Amount = meds.Medication_Amount,
                        Medication = meds.Medication_Name,
                        Time = meds.Medication_Time,
                        ScreenMaxWidth = ScreenWidth
                    };
                    displayMeds.Add(item);
                }





                FoodDrink Food = null;
                try
                {
                    // Food is optional: a missing or empty "Food" array leaves it null, and an
                    // empty FoodDrink is used in the model instead.
                    Food = JsonConvert.DeserializeObject<FoodDrink>(jsonObj["Food"][0].ToString());
                } catch (Exception ex)
                {

                }


                // Attendance fields default to empty strings; each read is guarded, so an empty
                // Attendance list yields blanks instead of failing.
                var AttendanceArrivalTime = "";
                var AttendanceDepartedTime = "";
                var AttendanceComment = "";

                try
                {
                    AttendanceArrivalTime = Attendance[0].Attendance_ArrivalTime;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    AttendanceDepartedTime = Attendance[0].Attendance_DepartureTime;
                }
                catch (Exception ex)
                {

                }

                try
                {
                    AttendanceComment = Attendance[0].Attendance_Comment;
                }
                catch (Exception ex)
                {

                }


                //return the entire model
                var wellbeingModel = new WellbeingModel()
                {
                    ArrivalTime = AttendanceArrivalTime,
                    DepartedTime = AttendanceDepartedTime,
                    AttendanceComment = AttendanceComment,
                    AttendanceScreenMaxWidth = ScreenWidth,
                    Toileting = displayToileting,
                    Accidents = displayAccident,
                    BottleFeeds = displayBottle,
                    FoodAndDrink = Food == null ? new FoodDrink() : Food,
                    Medications = displayMeds,
                    Sleeping = displaySleeping
                };


                return wellbeingModel;

            }
            catch (Exception ex)
            {
                throw new Exception("ERROR");
            }
        }

        /// <summary>
        /// Serialises the stack trace with device model, manufacturer, OS version, app version,
        /// platform, branch name and current user GUID. Missing preferences become the placeholders
        /// shown. The token appears only as a presence flag.
        /// </summary>
        private string PackageError(string stackTrace)
        {
            var deviceModel = DeviceInfo.Model.ToString();
            var deviceManufacturer = DeviceInfo.Manufacturer.ToString();
            var deviceOs = DeviceInfo.VersionString.ToString();
            var appVersionTracker = VersionTracking.CurrentVersion.ToString();
            var devicePlatform = DeviceInfo.Platform.ToString();
            var branchName = Preferences.Get("BranchName", "BRANCH_NOT_FOUND");
            var currentUserGuid = Preferences.Get("CurrentGUID", "USER_NOT_FOUND");
            var token = Preferences.ContainsKey("token") ? "TOKEN_PRESENT" : "TOKEN_NOT_FOUND";
            var postObject = new Dictionary<string, object>() {{"StackTrace",stackTrace},{ "DeviceModel",deviceModel },
            { "DeviceManufacturer",deviceManufacturer },{ "DeviceOS",deviceOs },{ "AppVersion",appVersionTracker },
                { "DevicePlatform",devicePlatform }, { "BranchName",  branchName }, { "UserGUID", currentUserGuid },{ "Token", token}};
           

            var payload = JsonConvert.SerializeObject(postObject, Formatting.Indented);

            return payload;
        }

        /// <summary>
        /// Copies each named value into the static ConfigKey members, matching on the exact key
        /// name and using the first match. An absent key throws; that exception reaches
        /// GetConfigKeys after the earlier assignments have already happened.
        /// </summary>
        private void StoreConfigKeys(List<ConfigKeyDownloaded> configKeys)
        {
            ConfigKey.MobileTopXObs = configKeys.Where(ck => ck.Config_Key == "MobileTopXObs").FirstOrDefault().Config_Value;
            ConfigKey._AllowEndOfYearReports = configKeys.Where(ck => ck.Config_Key == "AllowEndOfYearReports").FirstOrDefault().Config_Value;
            ConfigKey._AllowFlipBooks = configKeys.Where(ck => ck.Config_Key == "AllowFlipBooks").FirstOrDefault().Config_Value;
            ConfigKey._AllowHomeObservations = configKeys.Where(ck => ck.Config_Key == "AllowHomeObservations").FirstOrDefault().Config_Value;
            ConfigKey._AllowParentPortalWellbeing = configKeys.Where(ck => ck.Config_Key == "AllowParentPortalWellbeing").FirstOrDefault().Config_Value;
            ConfigKey._HideObservationAuthor = configKeys.Where(ck => ck.Config_Key == "HideObservationAuthor").FirstOrDefault().Config_Value;
            ConfigKey._ParentPortalHideAssessment = configKeys.Where(ck => ck.Config_Key == "ParentPortalHideAssessment").FirstOrDefault().Config_Value;
            ConfigKey._ParentPortalHideNextSteps = configKeys.Where(ck => ck.Config_Key == "ParentPortalHideNextSteps").FirstOrDefault().Config_Value;
            ConfigKey._ParentPortalHideVoiceComments = configKeys.Where(ck => ck.Config_Key == "ParentPortalHideVoiceComments").FirstOrDefault().Config_Value;
            ConfigKey._ParentPortalShowAchievement = configKeys.Where(ck => ck.Config_Key == "ParentPortalShowAchievement").FirstOrDefault().Config_Value;
            ConfigKey._ParentPortalShowAgeBands = configKeys.Where(ck => ck.Config_Key == "ParentPortalShowAgeBands").FirstOrDefault().Config_Value;
            ConfigKey._PortalCloseDate = configKeys.Where(ck => ck.Config_Key == "PortalCloseDate").FirstOrDefault().Config_Value;
            ConfigKey._PortalObservationStartDate = configKeys.Where(ck => ck.Config_Key == "PortalObservationStartDate").FirstOrDefault().Config_Value;
            ConfigKey._PortalOpenDate = configKeys.Where(ck => ck.Config_Key == "PortalOpenDate").FirstOrDefault().Config_Value;
            ConfigKey._PrintParentPortal = configKeys.Where(ck => ck.Config_Key == "PrintParentPortal").FirstOrDefault().Config_Value;
            ConfigKey._RealTimeDailySummary = configKeys.Where(ck => ck.Config_Key == "RealTimeDailySummary").FirstOrDefault().Config_Value;
            ConfigKey._RequestDate = configKeys.Where(ck => ck.Config_Key == "RequestDate").FirstOrDefault().Config_Value;
            ConfigKey._ShowParentArchivedPupil = configKeys.Where(ck => ck.Config_Key == "ShowParentArchivedPupil").FirstOrDefault().Config_Value;
            ConfigKey._VideoFaceMarkers = configKeys.Where(ck => ck.Config_Key == "VideoFaceMarkers").FirstOrDefault().Config_Value;
            ConfigKey._PortalCloseOption = configKeys.Where(ck => ck.Config_Key == "PortalCloseOption").FirstOrDefault().Config_Value;
            ConfigKey._PortalObservationFilter = configKeys.Where(ck => ck.Config_Key == "PortalObservationFilter").FirstOrDefault().Config_Value;
            ConfigKey._LastTermDate = configKeys.Where(ck => ck.Config_Key == "LastTermDate").FirstOrDefault().Config_Value;

        }

        /// <summary>
        /// Passes the parameters to the media fetch endpoint and returns the client's dictionary
        /// unchanged, with no error-prefix check.
        /// </summary>
        public async Task<Dictionary<string, object>> GetFullImage(Dictionary<string, object> parameters)
        {
            var result = await client.GetFullImage("/fetchmedia", parameters);
            return result;
        }

        /// <summary>
        /// Posts the account removal request; the server's "ERROR..." text is returned as-is, and
        /// anything else becomes "Success".
        /// </summary>
        public async Task<string> RemoveAccount(Dictionary<string, object> parameters)
        {
            var result = await client.PostItems("/removeparentaccount", parameters);

            if (IsErrorInResponse(result))
            {
                return result;
            }

            return "Success";
        }
    }
}
