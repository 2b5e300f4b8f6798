/*
 * Checks each job of the app end to end in this process. A test launches RainAlarmActivity on a
 * fresh personal folder, or builds a RainAlarmService by hand, serves a drawn radar image under
 * the radar's file name, and then reads back the screen, the saved files or the posted
 * notification. Choosing a radar in the drop-down, even the one already chosen, makes the service
 * download at once, so Pick also serves as a poll. Posted returns the single active notification;
 * comparing it by reference with an earlier one tells whether anything new was posted.
 */
using System;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Widget;
using SkiaSharp;
using Xunit;

namespace RainAlarmAU.Tests
{
    // One test a job, through the activity and the service as the app joins them.
    public class JobTests : Device
    {
        /// <summary>
        /// This is the name of the IDR714 radar, as the choosing test's saved radarURLIndex shows.
        /// </summary>
        const string Sydney = "NSW - 64 km Sydney Radar";
        /// <summary>
        /// Tests that draw rain here expect an alarm with the default square, so these top-left
        /// 75x75 pixels lie within it.
        /// </summary>
        static readonly SKRectI Square = new SKRectI(0, 0, 75, 75);

        [Fact]
        public void StartLoadsTheSavedSettingsAndShowsThemFromTheBoundService()
        {
            // Served at 60x60, so that any download would show 60x60 instead of the saved 100x80.
            Serve("IDR402.gif", Radar(60, 60, SKColors.Black));
            var activity = Launch(saved =>
            {
                saved.radarURLIndex = UrlIndex("IDR402.gif");
                saved.loadOverWIFIOnly = false;
                saved.MajorRainActivity = false;
                saved.rainImage[0] = Decode(Radar(100, 80, SKColors.Black));
            });

            Assert.Equal("ACT - 256 km Canberra Radar", activity.FindViewById<AutoCompleteTextView>(Resource.Id.radarName).Text);
            Assert.False(activity.FindViewById<CheckBox>(Resource.Id.wifiOnly).Checked);
            Assert.False(activity.FindViewById<CheckBox>(Resource.Id.majorRain).Checked);
            Assert.Equal("100x80", Shown(activity));
            Thread.Sleep(500); // the one poll thread sleeps: this start polls nothing
            // Reading the saved file back checks that the start neither downloaded a new image nor
            // overwrote the saved one.
            Assert.Equal(100, SaveAndLoad.LoadBitmap("rainImage0").Width);
        }

        [Fact]
        public void PollDownloadsSkipsAnUnchangedImageShiftsTheHistoryAndSaves()
        {
            NewPersonalFolder();
            // Built by hand, with no poll thread and no activity, so each LoadRainImages call is
            // exactly one poll.
            var service = new RainAlarmService { radarURLIndex = UrlIndex("IDR713.gif"), loadOverWIFIOnly = false };
            Serve("IDR713.gif", Radar(64, 64, SKColors.Black));
            service.LoadRainImages();
            var first = service.rainImage[0];
            // The same bytes again count as unchanged, so nothing shifts into slot 1.
            service.LoadRainImages();
            Assert.Null(service.rainImage[1]);

            // The blue square makes the image differ, so this poll keeps it and moves the earlier
            // image down into slot 1.
            Serve("IDR713.gif", Radar(64, 64, SKColors.Black, Square));
            service.LoadRainImages();

            Assert.Same(first, service.rainImage[1]);
            Assert.Equal(64, service.rainImage[0].Width);
            Assert.True(File.Exists(Path.Combine(folder, "rainImage1")));
        }

        [Fact]
        public void RainInTheSquarePostsAnAlarmWithSoundAndLights()
        {
            // radarURLIndex is already Sydney's, so each Pick re-selects the same radar and
            // downloads again.
            var activity = Launch(saved => saved.radarURLIndex = UrlIndex("IDR714.gif"));
            Serve("IDR714.gif", Radar(512, 512, SKColors.Black));
            Pick(activity, Sydney);
            var before = Posted();
            // The first download is the blank baseline; this one adds rain inside the square,
            // which the service compares against that baseline.
            Serve("IDR714.gif", Radar(512, 512, SKColors.Black, Square));
            Pick(activity, Sydney);

            var alarm = Posted();
            Assert.NotSame(before, alarm);
            Assert.Matches(@"^Rain detected: \d\d:\d\d:\d\d$", alarm.Extras.GetString(Notification.ExtraText));
            Assert.NotNull(alarm.Sound);
            Assert.True(alarm.LedOnMS > 0);
        }

        [Fact]
        public void AFailedDownloadPostsANotification()
        {
            var activity = Launch();
            var before = Posted();
            Pick(activity, "NSW - 512 km Sydney Radar");

            Assert.NotSame(before, Posted());
            Assert.Matches(@"^Couldn't load radar image at \d\d:\d\d:\d\d$", Posted().Extras.GetString(Notification.ExtraText));
            Assert.Equal("no image", Shown(activity));
        }

        [Fact]
        public void ChoosingARadarSelectsItClearsTheHistorySavesAndLoads()
        {
            // Two saved images give the history that choosing a radar has to clear.
            var activity = Launch(saved =>
            {
                saved.rainImage[0] = Decode(Radar(300, 300, SKColors.White));
                saved.rainImage[1] = Decode(Radar(300, 300, SKColors.Gray));
            });
            Serve("IDR714.gif", Radar(300, 300, SKColors.Black));
            var before = Posted();
            Pick(activity, Sydney);

            Assert.Equal("300x300", Shown(activity));
            Assert.Equal(UrlIndex("IDR714.gif").ToString(), Saved("radarURLIndex"));
            Assert.False(File.Exists(Path.Combine(folder, "rainImage1")));
            // No post is made: choosing cleared the history, so the first download of the new
            // radar has no earlier image to compare with.
            Assert.Same(before, Posted());

            // Text that names no radar, or a radar's URL, keeps the radar picked
            var service = new RainAlarmService { radarURLIndex = UrlIndex("IDR714.gif") };
            service.OnBind(null);
            service.SetRadarName("Nowhere");
            service.SetRadarName("http://www.bom.gov.au/radar/IDR713.gif");
            Assert.Equal(UrlIndex("IDR714.gif"), service.radarURLIndex);
        }

        [Fact]
        public void ATapSetsTheSquareInsideTheImageAndSavesIt()
        {
            var activity = Launch(saved => saved.rainImage[0] = Decode(Radar(200, 200, SKColors.Black)));
            var image = activity.FindViewById<ImageView>(Resource.Id.radarImage);
            // The centred square would run past the 200-pixel edge in x, so it ends at 200 and
            // starts 75 pixels before that; in y, well inside the image, it gives 63–138 around
            // 100.
            image.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Down, 190, 100, Android.Views.MetaKeyStates.None));

            Assert.Equal(new[] { "125", "200", "63", "138" }, new[] { Saved("rectangleX1"), Saved("rectangleX2"), Saved("rectangleY1"), Saved("rectangleY2") });
        }

        [Fact]
        public void WithWifiOnlyCheckedAndWifiOffNothingLoads()
        {
            var activity = Launch(saved => saved.loadOverWIFIOnly = false);
            Serve("IDR714.gif", Radar(128, 128, SKColors.Black));
            // Setting Checked raises CheckedChange, so the activity's handler saves at once.
            activity.FindViewById<CheckBox>(Resource.Id.wifiOnly).Checked = true;
            Assert.Equal("True", Saved("loadOverWIFIOnly"));
            var wifi = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            try
            {
                // ConnectivityManager reports this switch as the state of the Wi-Fi network.
                wifi.SetWifiEnabled(false);
                Pick(activity, Sydney);
                Assert.Equal("no image", Shown(activity));
            }
            finally
            {
                // Restored even if an assertion fails, because the Wi-Fi switch is one static
                // value shared by every test.
                wifi.SetWifiEnabled(true);
            }
            // With Wi-Fi back, the same pick downloads, which shows the switch alone had stopped
            // it.
            Pick(activity, Sydney);
            Assert.Equal("128x128", Shown(activity));
        }

        [Fact]
        public void MajorRainNeedsAQuarterOfTheSquareAndMinorRainOnePercent()
        {
            var activity = Launch(saved => saved.radarURLIndex = UrlIndex("IDR714.gif"));
            // For a 75-pixel square, as the tap tests save, a quarter is about 1406 pixels and one
            // percent about 56, so 400 lies between the two thresholds.
            var shower = new SKRectI(10, 10, 30, 30); // 400 changed pixels
            Serve("IDR714.gif", Radar(512, 512, SKColors.Black));
            Pick(activity, Sydney);
            var before = Posted();
            Serve("IDR714.gif", Radar(512, 512, SKColors.Black, shower));
            Pick(activity, Sydney);
            // Major rain starts checked, as unchecking it below changes the saved value, so 400
            // changed pixels raise nothing.
            Assert.Same(before, Posted());

            activity.FindViewById<CheckBox>(Resource.Id.majorRain).Checked = false;
            Assert.Equal("False", Saved("majorRainActivity"));
            // Going back to the blank image changes the same 400 pixels again, and with minor rain
            // that is now enough for an alarm.
            Serve("IDR714.gif", Radar(512, 512, SKColors.Black));
            Pick(activity, Sydney);
            Assert.NotSame(before, Posted());
            Assert.StartsWith("Rain detected", Posted().Extras.GetString(Notification.ExtraText));
        }

        [Fact]
        public void SettingsAndImagesAreRestoredOnTheNextStart()
        {
            var activity = Launch(saved => saved.loadOverWIFIOnly = false);
            Serve("IDR714.gif", Radar(300, 300, SKColors.Black));
            Pick(activity, Sydney);
            // A tap at (150, 150) on the 300x300 image gives 113–188 on both axes.
            activity.FindViewById<Android.Views.View>(Resource.Id.radarImage)
                .DispatchTouchEvent(Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Down, 150, 150, Android.Views.MetaKeyStates.None));
            activity.FindViewById<CheckBox>(Resource.Id.majorRain).Checked = false;

            // A fresh service reads what the activity's handlers saved, as it would on the next
            // start.
            var next = new RainAlarmService();
            next.LoadSavedValues();

            Assert.Equal(UrlIndex("IDR714.gif"), next.radarURLIndex);
            Assert.Equal((113, 188, 113, 188), (next.rectangleX1, next.rectangleX2, next.rectangleY1, next.rectangleY2));
            Assert.False(next.loadOverWIFIOnly);
            Assert.False(next.MajorRainActivity);
            Assert.Equal(300, next.rainImage[0].Width);
            // Only one image was downloaded since the radar was chosen, so slot 1 stays empty.
            Assert.Null(next.rainImage[1]);
        }
    }
}
