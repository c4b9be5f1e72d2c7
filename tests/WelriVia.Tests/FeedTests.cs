/*
 * Drives the signed-in parent's observation feed end to end against the stub portal: switching
 * settings, likes, comments, next steps, outcomes and the media viewer. Each test starts its own
 * Portal process and runs on a fresh Phone, so data written in one test cannot reach another.
 * ShowFeed puts every test at the same loaded feed first. Checks read either the visible texts and
 * images through Phone and Touch, or the request lines the portal prints to its output, which show
 * what the app actually sent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelriVia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelriVia.Tests
{
    public class FeedTests
    {
        // Signs in and waits for Oak Tree Nursery's feed.
        static void ShowFeed(Phone phone)
        {
            phone.SignIn();
            Loaded(phone, "Singing at circle time");
        }

        /// <summary>
        /// Passes only when the title is shown and the loading text is gone, so a feed still
        /// half-loaded does not count. The pattern variable takes one snapshot of the texts per
        /// check, so both conditions test the same screen.
        /// </summary>
        static void Loaded(Phone phone, string title) =>
            phone.Until(() => phone.Texts() is var t && t.Contains(title) && !t.Contains("Loading... Please wait"), title);

        /// <summary>
        /// Pumps after going back so the page underneath is shown before the caller taps or reads
        /// anything.
        /// </summary>
        static void Back(Phone phone)
        {
            Touch.Back();
            phone.Pump();
        }

        /// <summary>
        /// Local path where a downloaded media file sits under the phone's home folder; the media
        /// test compares these files with the ones the portal serves.
        /// </summary>
        static string Media(Phone phone, string name) => Path.Combine(phone.Home, "Documents", "DALVIRIA Media", name);

        [Fact]
        public void FeedShowsTheSelectedSettingsObservationsAndSwitchingSettingShowsTheOthers()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    var oak = phone.Texts();
                    // The child's name is counted rather than merely found, so the first setting
                    // must list exactly three entries carrying it.
                    Assert.Equal(3, oak.Count(t => t == "Amy Parker"));
                    Assert.Contains("Amy filled a pot with compost and pushed three seeds in with her finger.\n", oak);
                    Assert.Contains("Likes (2): Miss Hughes, Jane Parker", oak);
                    Assert.Contains("Comments (2)", oak);
                    Assert.DoesNotContain("Painting a rainbow", oak);

                    Touch.Choose("Willow Lane Pre-School");
                    Loaded(phone, "Painting a rainbow");
                    var willow = phone.Texts();
                    Assert.Contains("Counting conkers", willow);
                    Assert.Contains("Ben named all the colours of the rainbow while painting.\n", willow);
                    Assert.Contains("Likes (1): Mrs Lewis", willow);
                    // The second setting's feed must not carry the first setting's child at all,
                    // which shows the list is replaced rather than merged.
                    Assert.DoesNotContain("Amy Parker", willow);

                    Touch.Choose("Oak Tree Nursery");
                    Loaded(phone, "Planting sunflower seeds");
                    // Switching back must show the first setting again with nothing left over from
                    // the second.
                    Assert.DoesNotContain("Ben Parker", phone.Texts());

                    // A setting chosen while a pull still loads starts no second refresh beside it.
                    int Syncs() { lock (portal.Output) return portal.Output.Count(l => l == "GET /getallobservationidsforuser -> 200"); }
                    // Syncs reads the output under its lock because the portal's handler appends
                    // lines from another thread. The baseline is taken before the pull, so only
                    // requests caused by it are counted.
                    var syncs = Syncs();
                    Touch.PullToRefresh();
                    Touch.Choose("Willow Lane Pre-School");
                    Loaded(phone, "Painting a rainbow");
                    // An extra pump gives any second refresh the chance to reach the portal before
                    // the count is checked.
                    phone.Pump();
                    phone.Until(() => Syncs() > syncs, "the sync");
                    // Exactly one new sync is allowed: with a baseline of 2 the count must be 3,
                    // not 4.
                    Assert.Equal(syncs + 1, Syncs());
                });
        }

        [Fact]
        public void LikeAndUnlikeAreStoredByThePortal()
        {
            using (var portal = new Portal())
            {
                // Expected like lines in feed order after the two taps. The first card gains the
                // signed-in parent's like, and the second, which had two likes, loses it.
                var likes = new[] { "Likes (1): Jane Parker", "Likes (1): Miss Hughes", "Likes (0)" };
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    phone.Tap("Like");
                    phone.Tap("Like", 1);
                    Assert.Equal(likes, phone.Texts().Where(t => t.StartsWith("Likes")));
                    // Only the first card, now liked by the signed-in parent, shows the blue
                    // thumb; the other two show grey.
                    Assert.Equal(new[] { "thumb_blue.png", "thumb_grey.png", "thumb_grey.png" },
                        Touch.Visible().OfType<Image>().Select(i => (i.Source as FileImageSource)?.File).Where(f => f?.StartsWith("thumb_") == true));
                });
                // The second run gets a new home folder and database but the same portal, so these
                // like lines can only come back from what the portal stored.
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    Assert.Equal(likes, phone.Texts().Where(t => t.StartsWith("Likes")));
                });
            }
        }

        [Fact]
        public void CommentsArePostedAndTheParentsOwnDeletedButNotWhenEmpty()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    // Index 1 opens the comments of the second card, which already has two.
                    phone.Tap("Write a comment", 1);
                    phone.Until(() => phone.Texts().Contains("We will check on the seeds every morning."), "the comments");
                    Assert.Single(Touch.Visible().OfType<ImageButton>());
                    Back(phone);
                    // The third card has no comments yet, so its comment page starts empty.
                    phone.Tap("Write a comment", 2);
                    phone.PageOf<CommentPage>();
                    // Posting with the box still empty must be refused with a toast.
                    phone.Tap("Post");
                    phone.Saw("TOAST Please write a comment first");

                    phone.Type("Write a comment", "Lovely to see");
                    phone.Tap("Post");
                    phone.Until(() => phone.Texts().Contains("Lovely to see"), "the new comment");
                    // The answer is queued before the tap because Tap pumps until idle, so the
                    // confirmation dialog finds its Yes already waiting.
                    phone.Answer("Yes");
                    phone.Tap("trash.png");
                    phone.Saw("ALERT Remove Comment | Remove this comment? -> Yes");
                    phone.Until(() => !phone.Texts().Contains("Lovely to see"), "the comment removed");
                    // Waiting on the portal's log proves the removal was sent, not only hidden on
                    // screen.
                    phone.Until(() => portal.Output.Contains("POST /deletemyvoice -> 200"), "the delete");
                    Assert.Contains("POST /myvoicev2 -> 200", portal.Output);

                    Back(phone);
                    // The third card is back to zero because the only comment posted there was
                    // removed; the second still shows its two.
                    Assert.Equal(new[] { "Comments (0)", "Comments (2)", "Comments (0)" }, phone.Texts().Where(t => t.StartsWith("Comments")));
                });
        }

        [Fact]
        public void NextStepsAndOutcomesShowThoseOfTheObservation()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    // Index 1 again targets the second card. The whole next-step page is compared,
                    // so any extra text fails the test.
                    phone.Tap("Next Steps", 1);
                    phone.PageOf<NextStepPage>();
                    Assert.Equal(new[] { "20/02/25", "Build a tower taller than herself with a friend.", "✔" }, phone.Texts());
                    Back(phone);

                    phone.Tap("Outcomes", 1);
                    phone.PageOf<AssessmentPage>();
                    Assert.Contains("[UW-NW-3] [The Natural World] - Plants seeds and cares for growing plants.", phone.Texts());
                    // An outcome from another observation must not appear, which shows the page is
                    // limited to the tapped observation.
                    Assert.DoesNotContain("[EAD-BIE-2] [Being Imaginative and Expressive] - Remembers and sings entire songs.", phone.Texts());
                });
        }

        [Fact]
        public void MediaViewerShowsTheDownloadedMediaAndOpensVideoAndAudio()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    ShowFeed(phone);
                    // Walks up from the test assembly's folder to the stub portal's media folder,
                    // so downloaded files can be compared byte for byte with what was served.
                    var served = Path.Combine(Path.GetDirectoryName(typeof(Portal).Assembly.Location), "..", "..", "..", "..", "..", "stubs", "PortalServer", "media");
                    // The thumbnail is tapped by the local file path its image shows.
                    phone.Tap(Media(phone, "7001_thumb_garden.png"));
                    phone.PageOf<ImageViewerPage>();
                    Assert.Contains(Media(phone, "7001_thumb_garden_main.jpg"), Touch.Visible().OfType<Image>().Select(i => (i.Source as FileImageSource)?.File));
                    // The main file is saved under a .jpg name but must hold the served PNG's
                    // bytes unchanged.
                    Assert.Equal(File.ReadAllBytes(Path.Combine(served, "garden.png")), File.ReadAllBytes(Media(phone, "7001_thumb_garden_main.jpg")));

                    phone.Tap("playbutton.png");
                    Assert.Equal(Media(phone, "7002_thumb_clip_main.mp4"), phone.PageOf<VideoPlayer>().Path);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(served, "clip.mp4")), File.ReadAllBytes(Media(phone, "7002_thumb_clip_main.mp4")));
                    Back(phone);
                    // One back leaves the video player and the other leaves the image viewer,
                    // returning to the feed.
                    Back(phone);

                    // The audio card's icon also opens the image viewer, whose play button then
                    // opens the audio player on the downloaded file.
                    phone.Tap("audio.png");
                    phone.PageOf<ImageViewerPage>();
                    phone.Tap("playbutton.png");
                    Assert.Equal(File.ReadAllBytes(Path.Combine(served, "song.mp3")), File.ReadAllBytes(phone.PageOf<AudioPlayer>().Path));
                });
        }
    }
}
