/*
 * Turns locally stored observations into display cards for a branch's feed. GetDisplayObservations
 * requires an internet connection. It then takes a page of observation IDs from
 * GetSetOfObservationIDs and has DownloadUpdatedObservations request any not yet downloaded, per
 * child. For each ID it reads the observation's pupils, details, media, comments, likes, next
 * steps and assessments from App.ObservationDatabase and builds a DisplayObservation, returning
 * the cards ordered by latest activity. The other public methods are standalone lookups or
 * wrappers around DatabaseService calls that reduce the response to "Success" or "Error", posting
 * any failure through ErrorHelper.
 */
using WelriVia.Models;
using WelriVia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelriVia.Helpers
{
    public class ObservationHelper
    {
        /// <summary>
        /// Created once per helper in the constructor and shared by the download and per-user
        /// request methods.
        /// </summary>
        private DatabaseService databaseService;

        public ObservationHelper()
        {
            databaseService = new DatabaseService();
        }

        /// <summary>
        /// Returns an empty list straight away when offline. n and setNumber are passed to
        /// GetSetOfObservationIDs to choose which IDs form this page. An observation whose card
        /// fails to build is reported and left out rather than ending the whole call.
        /// </summary>
        public async Task<List<DisplayObservation>> GetDisplayObservations(int setNumber, int n, string branchKey)
        {
            if (!CheckInternetConnection())
            {
                return new List<DisplayObservation>();
            }

            List<DisplayObservation> displays = new List<DisplayObservation>();
            // Never changed below, so every card built here gets NIncrement 0.
            int nIncrement = 0;
            
            // Add last N new Obs
            List<ObservationID> obIds = GetSetOfObservationIDs(n, setNumber, branchKey);
            
            // The branch's BranchID limits the pupil-name lookups below to children of this
            // branch. The download step that follows has its result ignored, so cards are built
            // from whatever the local database holds even when a request fails.
            Branch br = App.ObservationDatabase.GetBranchByBranchKey(branchKey);

            // Now we have set of ObservationID objects, we need to download any we don't have downloaded
            await DownloadUpdatedObservations(obIds, branchKey);

            // Records observations already turned into cards, so an ID listed more than once
            // yields a single card. An ID is recorded only after its card is built.
            List<int> obIdsCollected = new List<int>();

            foreach (ObservationID obID in obIds)
            {
                if (!obIdsCollected.Contains(obID.EYFSPupilObservation_ObservationID))
                {
                    Observation obs = App.ObservationDatabase.GetObservationByObservationID(obID.EYFSPupilObservation_ObservationID);

                    if (obs != null)
                    {
                        // Observations dated before the configured portal start date are skipped
                        // without being recorded in obIdsCollected.
                        if(obs.ObDate < ConfigKey.PortalObservationStartDate)
                        {
                            continue;
                        }

                        Child pup = App.ObservationDatabase.GetChildByPupilID(obs.PupilId);

                        List<ObservationPupil> obps = App.ObservationDatabase.GetChildrenByObservationID(obs.ObID);

                        string pupils = "";
                        // Builds a comma-separated list of tagged pupils, leaving out any whose
                        // pupil ID has no child record in this branch.
                        foreach(ObservationPupil obp in obps)
                        {
                            Child c = App.ObservationDatabase.GetChildByPupilIDAndBranchID(obp.PupilID, br.BranchID);
                            if (c != null)
                            {
                                pupils += c.PupilFirstName + " " + c.PupilLastName + ", ";
                            }
                        }
                        // Strips the trailing separator, e.g. "A B, C D, " becomes "A B, C D"; an
                        // empty string is left alone.
                        if (pupils.Length > 1)
                        {
                            pupils = pupils.Remove(pupils.Length - 2, 2);
                        }

                        List<ObservationDetails> ods = App.ObservationDatabase.GetAllObservationDetailByObservationID(obs.ObID);

                        List<ObservationDetails> odOrdered = new List<ObservationDetails>();

                        // Details are ordered by ascending ObDetailID, which fixes both the order
                        // of the text lines and the order of media, and so decides which three
                        // become thumbnails.
                        if (ods != null)
                        {
                            odOrdered = ods.OrderBy(o => o.ObDetailID).ToList();
                        }
                        
                        List<ObservationMedia> medias = new List<ObservationMedia>();

                        string obDisplayDetail = "";

                        // The first UserShortDetails row supplies the first and last name matched
                        // against like user names below.
                        UserShortDetails userDets = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();

                        List<ObservationNextStep> nextSteps = App.ObservationDatabase.GetAllObservationNextStepsByObservationID(obs.ObID);
                        List<ObservationAssessment> assessments = App.ObservationDatabase.GetAllObservationAssessmentsByObservationID(obs.ObID);

                        try
                        {
                            // Each detail adds one line of text ending in a newline. An exception
                            // here is reported, and the card is still built with whatever text and
                            // media were gathered before it.
                            foreach (ObservationDetails ob in odOrdered)
                            {
                                obDisplayDetail += ob.ObDetail + "\n";

                                List<ObservationMedia> detailMedia = App.ObservationDatabase.GetAllObservationMediaByObservationDetailID(ob.ObDetailID);

                                if (detailMedia != null)
                                {
                                    foreach (ObservationMedia med in detailMedia)
                                    {
                                        // Media with MediaTypeID 2 have their thumbnail replaced
                                        // by audio.png before being collected.
                                        if (med.MediaTypeID == 2)
                                        {
                                            med.MediaThumbSource = "audio.png";
                                        }

                                        medias.Add(med);
                                    }
                                }
                            }
                        }
                        catch (Exception e) { ErrorHelper.PostError("Error collecting observtion media: " + e.Message.ToString()); }

                        ObservableCollection<ObservationComment> comments = new ObservableCollection<ObservationComment>();
                        // Sorted by descending CommID, so index 0 holds the comment with the
                        // highest ID.
                        List<ObservationComment> oc = App.ObservationDatabase.GetAllObservationCommentsByObservationID(obs.ObID).OrderByDescending(c => c.CommID).ToList();
                        ObservationComment latestComment = new ObservationComment();
                        if (oc != null)
                        {
                            // Comments are only loaded when this flag is set; otherwise the list
                            // stays empty and latestComment keeps its default values.
                            if (ConfigKey.ParentPortalHideVoiceComments && oc.Count > 0)
                            {
                                // First come is most recent, which is latest comment
                                latestComment = oc[0];

                                // Add all of them to the comments list
                                foreach (ObservationComment c in oc)
                                {
                                    comments.Add(c);
                                }
                            }
                        }

                        List<ObservationLike> likes = App.ObservationDatabase.GetAllObservationLikesByObservationID(obs.ObID);
                        string likesText = "";
                        bool obLiked = false;
                        if (likes != null)
                        {
                            // The header shows the like count followed by each user name. With an
                            // empty list the trimming below still runs: with resource text L, "L
                            // (0): " loses its last two characters and becomes "L (0)".
                            likesText = LanguageResources.AppResources.Likes + " (" + likes.Count.ToString() + "): ";
                            foreach (ObservationLike like in likes)
                            {
                                likesText += like.UserName + ", ";

                                // A match needs the like's UserName to equal the first name, one
                                // space and the last name exactly.
                                if (like.UserName == userDets.UserFirstName + " " + userDets.UserLastName)
                                {
                                    obLiked = true;
                                }
                            }
                            likesText = likesText.Remove(likesText.Length - 2, 2);
                        }

                        // Each section flag is false when there are no items or the matching
                        // ParentPortalHide setting is on.
                        bool assessmentsBool = true;
                        if (assessments.Count == 0 || ConfigKey.ParentPortalHideAssessment)
                        {
                            assessmentsBool = false;
                        }

                        bool nextStepsBool = true;
                        if (nextSteps.Count == 0 || ConfigKey.ParentPortalHideNextSteps)
                        {
                            nextStepsBool = false;
                        }


                        DisplayInfo display = DeviceDisplay.MainDisplayInfo;
                        // Thumbnail size in device-independent units, three across after 100 units
                        // of margin. For a 1080-pixel-wide screen at density 3 this is (360 - 100)
                        // / 3 = 86.67, rounded by Convert.ToInt32 to 87.
                        int h = Convert.ToInt32(((display.Width / display.Density) - 100) / 3);

                        // Now we know how many media items we have, figure out how many are needed
                        // 0 picture - use ImageHeight == 0
                        // 1-3 picture - use ImageHeight == h
                        // 3+ picture - use ImageHeight == h, but make it spill out. 

                        try
                        {
                            // DisplayString is always filled in but only matters when
                            // DisplayOverflow is set; with five media it reads "+ 2". HasComments
                            // follows the stored comment count even when comments were not loaded
                            // into Comments. LatestComment is empty when CommDateStr equals
                            // "01/01/01". LatestUpdateDate takes the later of the comment date and
                            // the observation date, in ticks.
                            DisplayObservation displayOb = new DisplayObservation
                            {
                                ObsTitle = obs.Title,
                                ObsAuthor = ConfigKey.HideObservationAuthor ? "" : (obs.Author == null || obs.Author.Trim() == "" ? "" : obs.Author),
                                ObsClass = obs.ObClass,
                                ObsDate = obs.ObDate.Date.ToString("dd/MM/yyyy"),
                                ObsID = obs.ObID,
                                DisplayDetail = obDisplayDetail,
                                ObsPupilID = obs.PupilId,
                                ObsPupilName = pupils,
                                ImageHeight = medias.Count == 0 ? 0 : h,
                                Comments = comments,
                                NumberOfComments = LanguageResources.AppResources.Comments + " (" + comments.Count.ToString() + ")",
                                HasComments = oc.Count > 0,
                                CommentButtonText = LanguageResources.AppResources.LoadComments,
                                LikesString = likesText,
                                DisplayOverflow = medias.Count > 3,
                                DisplayString = "+ " + (medias.Count - 3).ToString(),
                                LikedByUser = obLiked,
                                LikeButtonImage = obLiked ? "thumb_blue.png" : "thumb_grey.png",
                                LikeTextColour = obLiked ? "#3882cc" : "#878686",
                                NextStepImage = nextSteps.Count > 0 ? "footprints.png" : "footprints_grey.png",
                                NextStepTextColour = nextSteps.Count > 0 ? "#3882cc" : "#878686",
                                NextStepsAdded = nextStepsBool,
                                AssessmentImage = assessments.Count > 0 ? "amark.png" : "assessments_grey.png",
                                AssessmentTextColour = (assessments.Count > 0 ? "#3882cc" : "#878686"),
                                AssessmentAdded = (assessments.Count > 0),
                                AssessmentsAdded = assessmentsBool,
                                NIncrement = nIncrement,
                                TypeID = obs.TypeID,
                                ShowComments = ConfigKey.ParentPortalHideVoiceComments,
                                LatestComment = latestComment.CommDateStr == "01/01/01" ? "" : latestComment.CommDateStr + " - \"" + latestComment.Comment + "\" --- " + latestComment.CommUserName,
                                LatestUpdateDate = latestComment.CommDate.Ticks > obs.ObDate.Date.Ticks ? latestComment.CommDate.Ticks : obs.ObDate.Date.Ticks
                            };

                            // Copies the first three media thumbnails into the three image slots
                            // in order. i advances on every pass, so the loop ends after at most
                            // three items.
                            int i = 0;

                            while (medias.Count > i && i < 3)
                            {
                                if (displayOb.Image1Source == null)
                                {
                                    displayOb.Image1Source = medias[i].MediaThumbSource;
                                    i++;
                                }
                                else if (displayOb.Image2Source == null)
                                {
                                    displayOb.Image2Source = medias[i].MediaThumbSource;
                                    i++;
                                }
                                else if (displayOb.Image3Source == null)
                                {
                                    displayOb.Image3Source = medias[i].MediaThumbSource;
                                    i++;
                                }
                                else
                                {
                                    i++;
                                }
                            }

                            // The ID is marked collected only after the card is added, so a
                            // failure in this block leaves the ID open for a later duplicate
                            // entry.
                            displays.Add(displayOb);
                            obIdsCollected.Add(obs.ObID);
                        }
                        catch (Exception e)
                        {
                            ErrorHelper.PostError("Error creating Display Observation: [" + obs.Title + "] " + e.Message.ToString());
                        }
                    }
                }
            }

            // The page arrives sorted by observation date, but cards are re-sorted here by latest
            // activity, so a recent comment can move an older observation to the top.
            displays = displays.OrderByDescending(d => d.LatestUpdateDate).ToList();
            return displays;
        }

        /// <summary>
        /// Makes one service request per child of the branch, each carrying that pupil's
        /// not-yet-downloaded observation IDs; a child with none still gets a request with an empty
        /// list. The first error response is reported and stops the loop with false. If the branch
        /// has no children the problem is reported, but true is returned.
        /// </summary>
        public async Task<bool> DownloadUpdatedObservations(List<ObservationID> obIds, string branchKey)
        {
            Branch branch = App.ObservationDatabase.GetBranchByBranchKey(branchKey);
            
            List<Child> children = App.ObservationDatabase.GetAllTableItems<Child>().Where(c => c.BranchID == branch.BranchID).ToList();

            if (children != null && children.Count > 0)
            {
                foreach (Child c in children)
                {
                    List<int> obIdsToSend = new List<int>();
                    foreach (ObservationID ob in obIds)
                    {
                        if (!ob.Downloaded && ob.EYFSPupilObservation_PupilID == c.PupilID)
                        {
                            obIdsToSend.Add(ob.EYFSPupilObservation_ObservationID);
                        }
                    }

                    string response = await databaseService.GetUpdatedObservations(obIdsToSend, branchKey, c.PupilID);

                    if (databaseService.IsErrorInResponse(response))
                    {
                        ErrorHelper.PostError("Error getting updated observations: " + response.ToString());
                        return false;
                    }
                }
            }
            else
            {
                ErrorHelper.PostError("Issue getting pupils for BranchKey.");
            }

            return true;
        }

        /// <summary>
        /// Reads one page of IDs for the branch, sorted newest first by EYFSObservation_Date, and
        /// filters it by PortalCloseOption. The while loop always returns on its first pass. Any
        /// exception, including a null result from the database, gives an empty list.
        /// </summary>
        public List<ObservationID> GetSetOfObservationIDs(int n, int setNumber, string branchKey)
        {
            try
            {
                bool requestIDs = true;
                while (requestIDs)
                {
                    //Get the set of Obs IDs
                    List<ObservationID> newObIDs = App.ObservationDatabase.GetNTableItems(n, setNumber, branchKey).OrderByDescending(o => o.EYFSObservation_Date).ToList();

                    //Early exit if we have 1 result with the BranchKey == "None"
                    if (newObIDs.Count == 1 && newObIDs[0].BranchKey == "None")
                    {
                        // A single row whose BranchKey is "None" marks no results and yields an
                        // empty list.
                        requestIDs = false;
                        return new List<ObservationID>();
                    }

                    List<ObservationID> finalObIDs = new List<ObservationID>();

                    foreach (ObservationID o in newObIDs)
                    {
                        try
                        {
                            long ticks = o.Date.Ticks;

                            // Filtering uses o.Date, not the sort date. Option 0 keeps IDs dated
                            // no later than LastTermDate. Options 1, 2 and 3 drop IDs dated after
                            // RequestDate minus 7, 3 or 1 days. Under option 2, an ID two days
                            // before RequestDate is dropped and one four days before is kept. Any
                            // other option keeps every ID. The continue statements move on to the
                            // next ID.
                            switch (ConfigKey.PortalCloseOption)
                            {
                                case 0:
                                    {
                                        if (ticks > ConfigKey.LastTermDate.Ticks)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            finalObIDs.Add(o);
                                        }
                                        break;
                                    }
                                case 1:
                                    {
                                        if (ticks > ConfigKey.RequestDate.AddDays(-7).Ticks)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            finalObIDs.Add(o);
                                        }
                                        break;
                                    }
                                case 2:
                                    {
                                        if (ticks > ConfigKey.RequestDate.AddDays(-3).Ticks)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            finalObIDs.Add(o);
                                        }
                                        break;
                                    }
                                case 3:
                                    {
                                        if (ticks > ConfigKey.RequestDate.AddDays(-1).Ticks)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            finalObIDs.Add(o);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        finalObIDs.Add(o);
                                        break;
                                    }
                            }
                        }
                        catch (Exception e) { ErrorHelper.PostError("Error adding obs for Portal Close Date options: " + e.Message.ToString()); }
                    }

                    requestIDs = false;
                    return finalObIDs;
                }

                return new List<ObservationID>();
            }
            catch (Exception)
            {
                return new List<ObservationID>();
            }
        }

        /// <summary>
        /// Collects the media of every detail of an observation in the order the details are
        /// returned, without the sorting or audio thumbnail substitution that
        /// GetDisplayObservations applies.
        /// </summary>
        public List<ObservationMedia> GetAllMediaForObservation(int obId)
        {
            List<ObservationMedia> retval = new List<ObservationMedia>();

            List<ObservationDetails> detailList = App.ObservationDatabase.GetAllObservationDetailByObservationID(obId);

            foreach (ObservationDetails detail in detailList)
            {
                List<ObservationMedia> objectList = App.ObservationDatabase.GetAllObservationMediaByObservationDetailID(detail.ObDetailID);

                if (objectList != null)
                {
                    foreach (ObservationMedia media in objectList)
                    {
                        retval.Add(media);
                    }
                }
            }

            return retval;
        }
        
        /// <summary>
        /// Only full internet access counts; constrained, local or unknown access is treated as
        /// offline.
        /// </summary>
        public bool CheckInternetConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Success requires the service response to be exactly "Success"; anything else is posted
        /// as an error and "Error" is returned.
        /// </summary>
        public async Task<string> GetAllObservationIDsForUser(string userGuid, string branchKey)
        {
            string response = await databaseService.GetAllObservationIDsForUser(userGuid, branchKey);

            if (response != "Success")
            {
                ErrorHelper.PostError("Error collecting observations for user: " + response.ToString());
                return "Error";
            }

            return "Success";
        }

        /// <summary>
        /// Unlike GetAllObservationIDsForUser, this expects upper-case "SUCCESS" from the service
        /// but still returns "Success" to the caller.
        /// </summary>
        public async Task<string> GetObservationActivityForUser(string branchKey, DateTime deviceDate, string userGuid)
        {
            string response = await databaseService.GetLatestObservationActivity(branchKey, deviceDate, userGuid);

            if (response != "SUCCESS")
            {
                ErrorHelper.PostError("Error collecting latest observation activity for user: " + response.ToString());
                return "Error";
            }

            return "Success";
        }
    }
}
