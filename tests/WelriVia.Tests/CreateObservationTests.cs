/*
 * Runs the app end to end against a local Portal on a Phone. Each test signs in, opens the create
 * observation form, fills it, and picks media by queuing real files on FilePicker.Queued before
 * the action sheet is answered. It then posts the form and checks what the portal stored, reading
 * it back through PortalReader with the seeded parent's own login. Files are written under
 * phone.Home, and the app's saved copies are read back from its DALVIRIAMedia folder.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using WelriVia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelriVia.Tests
{
    public class CreateObservationTests
    {
        // A PNG header of a 4x3 image, which is all the host reads of a picture.
        static readonly byte[] Png = Convert.FromHexString("89504E470D0A1A0A0000000D494844520000000400000003080200000000000000");

        // A movie header giving the duration in seconds.
        static byte[] Mp4(int seconds)
        {
            // Only the box size, the type, the timescale and the duration are filled in. The
            // timescale is 1000 at offset 20 and the duration is in those units at 24, so Mp4(150)
            // writes 150000, which is 150 seconds.
            var bytes = new byte[44];
            Encoding.ASCII.GetBytes("\0\0\0\x2Cmvhd").CopyTo(bytes, 0);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(20), 1000);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(24), seconds * 1000);
            return bytes;
        }

        /// <summary>
        /// The file goes under phone.Home, so the queued path names a real file that the picked
        /// FileResult can open.
        /// </summary>
        static string Write(Phone phone, string name, byte[] bytes)
        {
            var path = Path.Combine(phone.Home, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Each navigation helper pairs its taps with PageOf for the page the tap should lead to.
        /// </summary>
        static void OpenCreate(Phone phone)
        {
            phone.Tap("Create Observation");
            phone.PageOf<CreateObservationPage>();
        }

        static void Tag(Phone phone, params string[] names)
        {
            phone.Tap("Tag Children");
            phone.PageOf<TagChildPage>();
            foreach (var name in names)
                phone.Tap(name);
            // OK brings the form back with the tapped children tagged.
            phone.Tap("OK");
            phone.PageOf<CreateObservationPage>();
        }

        // Picks the files through the action sheet and waits until the form's preview slots show them.
        static void Add(Phone phone, string choice, int slots, params string[] paths)
        {
            // The paths and the sheet's answer are set before the tap that opens the sheet,
            // because that tap both shows the sheet and makes the pick.
            FilePicker.Queued.Enqueue(paths.ToList());
            phone.Answer(choice);
            phone.Tap("Add Media");
            // slots is the total shown in grid row 6, not the number added by this call. In the
            // first test, two picked files give 2, and the audio added after them gives 3.
            phone.Until(() => Touch.Visible().OfType<Image>().Count(i => Grid.GetRow(i) == 6 && i.Source != null) == slots, "the picked media");
        }

        /// <summary>
        /// Only the file names are compared. Directory.GetFiles throws if the app has not yet
        /// created the folder.
        /// </summary>
        static string[] SavedMedia(Phone phone) =>
            Directory.GetFiles(Path.Combine(phone.Home, "Documents", "DALVIRIAMedia")).Select(Path.GetFileName).ToArray();

        // Reads the portal's state as the seeded parent, through its own API.
        sealed class PortalReader
        {
            readonly HttpClient http;

            public PortalReader(Portal portal)
            {
                http = new HttpClient { BaseAddress = new Uri(portal.Url) };
                // A password grant for the seeded parent, whose token is then sent as a bearer
                // header on every later call.
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password", ["username"] = "parent@example.com", ["password"] = "Welcome123"
                });
                var token = Post("/token", form)["access_token"];
                http.DefaultRequestHeaders.Add("Authorization", "bearer " + token);
            }

            JsonNode Post(string url, HttpContent body)
            {
                var text = http.PostAsync(url, body).Result.Content.ReadAsStringAsync().Result;
                // An empty body gives null, which is why the media lookups below use ?. and Bytes
                // passes null through.
                return text == "" ? null : JsonNode.Parse(text);
            }

            JsonNode Post(string url, string json) => Post(url, new StringContent(json, Encoding.UTF8, "application/json"));

            // The observation of the child with the title: its comment, and its media and thumbnails by type id.
            public (string Comment, Dictionary<int, (byte[] Data, byte[] Thumbnail)> Media) Observation(string branchKey, int pupilId, string title)
            {
                // Every observation id for the branch is sent comma-joined in one request. Single
                // then throws unless exactly one observation has the title, and ToDictionary
                // throws if a media type repeats. In these tests type 1 holds the photo, 2 the
                // audio and 3 the video.
                var ids = JsonNode.Parse(http.GetStringAsync("/getallobservationidsforuser?BranchKey=" + branchKey).Result)["ObservationIDs"].AsArray()
                    .Select(i => i["EYFSPupilObservation_ObservationID"].ToString());
                var all = Post($"/getupdatedobservations?BranchKey={branchKey}&PupilID={pupilId}", "{\"Observations\":\"" + string.Join(",", ids) + "\"}");
                var obId = (int)all["ObsTable"].AsArray().Single(o => (string)o["Title"] == title)["ObID"];
                var detail = all["ObsDetailTable"].AsArray().Single(d => (int)d["ObID"] == obId);
                var media = all["ObsPhotoTable"].AsArray().Where(m => (int)m["ObDetailID"] == (int)detail["ObDetailID"])
                    .ToDictionary(m => (int)m["MediaTypeID"], m => (
                        Bytes(Post("/fetchmedia", "{\"MediaID\":" + m["MediaID"] + "}")?["MediaData"]),
                        Bytes(Post("/getthumbnailnew", "{\"FileName\":\"" + m["MediaThumbPath"] + "\"}")?["Thumbnail"])));
                return ((string)detail["ObDetail"], media);
            }

            /// <summary>
            /// Decodes the base64 text of a field, or gives null when the field is missing.
            /// </summary>
            static byte[] Bytes(JsonNode base64) => base64 == null ? null : Convert.FromBase64String((string)base64);
        }

        /// <summary>
        /// Two children are tagged, so the observation must appear under both seeded branches:
        /// OAKTREE-4821 with pupil 101, and WILLOW-7390 with pupil 202.
        /// </summary>
        [Fact]
        public void ParentTagsTwoChildrenAddsPhotoVideoAndAudioRemovesTheAudioAndPosts()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    OpenCreate(phone);
                    phone.Type("Title", "Baking at home");
                    phone.Type("Enter comment", "Amy and Ben made scones.");
                    Tag(phone, "Amy Parker", "Ben Parker");
                    var video = Mp4(5);
                    Add(phone, "Add Photo / Video", 2, Write(phone, "cake.png", Png), Write(phone, "clip.mp4", video));
                    Add(phone, "Pick Audio", 3, Write(phone, "song.m4a", new byte[] { 1, 2, 3 }));
                    // The photo is saved as a JPEG and the saved video is replaced by its compressed copy.
                    Assert.Equal(new[] { ".jpg", ".m4a", ".mp4" }, SavedMedia(phone).Select(Path.GetExtension).OrderBy(e => e));

                    // The viewer lists images, audio, then videos.
                    phone.Tap("audio.png");
                    phone.PageOf<ImageViewerPage>();
                    phone.Answer("Yes");
                    // With one image ahead of it in the viewer's order, the audio is the item at
                    // position 1.
                    phone.Tap("Remove", 1);
                    Touch.Back();
                    phone.PageOf<CreateObservationPage>();
                    phone.Tap("Post");
                    phone.Saw("TOAST Observation sent");

                    var reader = new PortalReader(portal);
                    foreach (var (key, pupil) in new[] { ("OAKTREE-4821", 101), ("WILLOW-7390", 202) })
                    {
                        var (comment, media) = reader.Observation(key, pupil, "Baking at home");
                        Assert.Equal("Amy and Ben made scones.", comment);
                        // No type 2 remains because the audio was removed. For the same reason no
                        // audio conversion call reaches the portal.
                        Assert.Equal(new[] { 1, 3 }, media.Keys.OrderBy(k => k));
                        Assert.Equal(Png, media[1].Data);
                        // The stored thumbnail of the photo is the same PNG bytes.
                        Assert.Equal(Png, media[1].Thumbnail);
                        Assert.Equal(video, media[3].Data);
                        Assert.NotNull(media[3].Thumbnail);
                    }
                    Assert.DoesNotContain("POST /convertaudio -> 200", portal.Output);

                    // A pull made while the feed still syncs starts nothing, so the parent pulls again.
                    phone.Tap("Portfolio");
                    // At most three pulls. Each waits for the loading text to go before checking
                    // the feed again.
                    for (var pulls = 0; pulls < 3 && !phone.Texts().Contains("Baking at home"); pulls++)
                    {
                        Touch.PullToRefresh();
                        phone.Until(() => !phone.Texts().Contains("Loading... Please wait"), "the feed");
                    }
                    Assert.Contains("Baking at home", phone.Texts());
                });
        }

        /// <summary>
        /// Of three picked files, the empty one raises only a File Error alert, and two fill slots:
        /// the upper-case .MP4 counts as a video and the PNG as a photo. Four more files bring the
        /// form to five items, shown as three preview slots plus a "+2" label. After that, a
        /// further Add Media gives the limit alert.
        /// </summary>
        [Fact]
        public void AnUnreadableVideoIsSkippedAnUpperCaseOneIsAVideoAndTheFormHoldsFiveItems()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    OpenCreate(phone);
                    // The form's bound values are set on the main thread, as a device requires.
                    var threads = new HashSet<int>();
                    ((INotifyPropertyChanged)phone.Page.BindingContext).PropertyChanged += (s, e) => { lock (threads) threads.Add(Environment.CurrentManagedThreadId); };

                    Add(phone, "Add Photo / Video", 2, Write(phone, "broken.mp4", new byte[0]), Write(phone, "CLIP.MP4", Mp4(5)), Write(phone, "a.png", Png));
                    phone.Saw("ALERT File Error");
                    Assert.DoesNotContain(phone.Lines, l => l.StartsWith("ALERT Media Error"));
                    // Exactly one saved file may be a .jpg, which comes from the one PNG that was
                    // picked.
                    Assert.Single(SavedMedia(phone), name => name.EndsWith(".jpg"));

                    Add(phone, "Add Photo / Video", 3, Write(phone, "b.png", Png), Write(phone, "c.png", Png), Write(phone, "d.png", Png), Write(phone, "late.mp4", Mp4(5)));
                    Assert.Contains("+2", phone.Texts());
                    phone.Tap("Add Media");
                    phone.Saw("ALERT Media Limit");
                    // Every change must have come on the thread running this callback. If no
                    // change had come at all, the set would be empty and this would fail.
                    Assert.Equal(new[] { Environment.CurrentManagedThreadId }, threads);
                });
        }

        /// <summary>
        /// Comment is checked before tagged children. Neither failed post reaches
        /// /observationparent, and after a fresh launch and PIN login the form is filled with the
        /// same title and comment.
        /// </summary>
        [Fact]
        public void PostingWithoutCommentOrChildAlertsAndTheDraftIsKeptUntilCleared()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    OpenCreate(phone);
                    phone.Type("Title", "Puddles");
                    phone.Tap("Post");
                    phone.Saw("ALERT Comment Required | Please enter a comment.");
                    phone.Type("Enter comment", "Jumping in puddles.");
                    phone.Tap("Post");
                    phone.Saw("ALERT No Children Tagged | Please tag at least one child.");
                    Assert.DoesNotContain(portal.Output, l => l.StartsWith("POST /observationparent"));

                    phone.Launch();
                    phone.Type("Enter PIN", "1234");
                    phone.Tap("Login");
                    OpenCreate(phone);
                    // The form has a single Entry and a single Editor, so these are the title and
                    // the comment.
                    var title = Touch.Visible().OfType<Entry>().Single();
                    var comment = Touch.Visible().OfType<Editor>().Single();
                    Assert.Equal(("Puddles", "Jumping in puddles."), (title.Text, comment.Text));
                    // "Yes" is queued for the confirmation that Clear Form asks for.
                    phone.Answer("Yes");
                    phone.Tap("Clear Form");
                    Assert.Equal(("", ""), (title.Text, comment.Text));
                });
        }

        /// <summary>
        /// A 150-second video is picked. The m4a audio goes through /convertaudio on posting, yet
        /// the portal still returns the original bytes of both files.
        /// </summary>
        [Fact]
        public void ALongVideoIsTrimmedAndCompressedAndNonMp3AudioIsConvertedWhenPosted()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    OpenCreate(phone);
                    phone.Type("Title", "Bedtime");
                    phone.Type("Enter comment", "Amy told a story.");
                    Tag(phone, "Amy Parker");
                    var video = Mp4(150);
                    var audio = new byte[] { 4, 5, 6 };
                    Add(phone, "Add Photo / Video", 1, Write(phone, "long.mp4", video));
                    Add(phone, "Pick Audio", 2, Write(phone, "story.m4a", audio));
                    // Neither the saved video nor its trimmed copy is left beside the compressed one.
                    Assert.Equal(new[] { ".m4a", ".mp4" }, SavedMedia(phone).Select(Path.GetExtension).OrderBy(e => e));
                    phone.Tap("Post");
                    phone.Saw("TOAST Observation sent");

                    Assert.Contains("POST /convertaudio -> 200", portal.Output);
                    var (_, media) = new PortalReader(portal).Observation("OAKTREE-4821", 101, "Bedtime");
                    // No photo was picked, so only audio (2) and video (3) are stored.
                    Assert.Equal(new[] { 2, 3 }, media.Keys.OrderBy(k => k));
                    Assert.Equal(audio, media[2].Data);
                    Assert.Equal(video, media[3].Data);
                });
        }
    }
}
