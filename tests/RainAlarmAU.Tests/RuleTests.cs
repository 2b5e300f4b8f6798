/*
 * Checks rules of RainAlarmService and SaveAndLoad with xUnit facts: pixel counting inside a
 * clamped square, image inequality, placement of the 75-pixel square, taps while no image is
 * loaded, the order of saved-value loading and bitmap deletion. Most facts build a fresh service,
 * and those touching files first call NewPersonalFolder.
 */
using System.IO;
using Android.Views;
using Android.Widget;
using SkiaSharp;
using Xunit;

namespace RainAlarmAU.Tests
{
    // The rules that the jobs rest on.
    public class RuleTests : Device
    {
        [Fact]
        public void PixelDifferenceCountsChannelChangesAboveFiveInsideTheClampedRectangle()
        {
            var service = new RainAlarmService();
            var grey = Decode(Radar(20, 10, new SKColor(100, 100, 100)));

            // A change of exactly 5 per channel does not count, so 105, 95, 105 against 100 gives
            // 0.
            Assert.Equal(0, service.GetPixelDifference(grey, Decode(Radar(20, 10, new SKColor(105, 95, 105))), 0, 0, 75, 75));
            // Blue differs by 6, so every pixel counts, and the square from -30 to 75 is clamped
            // to the whole 20 by 10 image: 200 pixels.
            Assert.Equal(200, service.GetPixelDifference(grey, Decode(Radar(20, 10, new SKColor(100, 100, 106))), -30, -30, 75, 75));
            // A size mismatch returns int.MaxValue instead of a count.
            Assert.Equal(int.MaxValue, service.GetPixelDifference(grey, Decode(Radar(20, 11, SKColors.Black)), 0, 0, 75, 75));
            Assert.Equal(0, service.GetPixelDifference(grey, null, 0, 0, 75, 75));
        }

        [Fact]
        public void ImagesDifferWhenOneIsMissingOrTheSizeOrAPixelDiffers()
        {
            var service = new RainAlarmService();
            var image = Decode(Radar(20, 10, SKColors.Black));

            // Two missing images count as equal, but a single missing one counts as different.
            Assert.False(service.ImagesAreDifferent(null, null));
            Assert.True(service.ImagesAreDifferent(image, null));
            Assert.True(service.ImagesAreDifferent(null, image));
            Assert.False(service.ImagesAreDifferent(image, Decode(Radar(20, 10, SKColors.Black))));
            Assert.True(service.ImagesAreDifferent(image, Decode(Radar(10, 20, SKColors.Black))));
            // Only the SKRectI argument, covering the corner pixel 19,9, differs, and that alone
            // is enough.
            Assert.True(service.ImagesAreDifferent(image, Decode(Radar(20, 10, SKColors.Black, new SKRectI(19, 9, 20, 10)))));
        }

        [Fact]
        public void TheSquareStaysInsideTheImageAndTapsPastItsEdgeAreIgnored()
        {
            var service = new RainAlarmService();
            // SetRectangle keeps the square inside this 200 by 100 image.
            service.rainImage[0] = Decode(Radar(200, 100, SKColors.Black));

            // A tap at 5,5 pins the square to the top-left edges.
            service.SetRectangle(5, 5);
            Assert.Equal((0, 75, 0, 75), (service.rectangleX1, service.rectangleX2, service.rectangleY1, service.rectangleY2));
            // A tap at 199,99 shifts it back from the far edges: X 125 to 200, Y 25 to 100.
            service.SetRectangle(199, 99);
            Assert.Equal((125, 200, 25, 100), (service.rectangleX1, service.rectangleX2, service.rectangleY1, service.rectangleY2));
            // X 201 is past the width, so the previous square is kept.
            service.SetRectangle(201, 50);
            Assert.Equal((125, 200, 25, 100), (service.rectangleX1, service.rectangleX2, service.rectangleY1, service.rectangleY2));
        }

        [Fact]
        public void ATapIsIgnoredWhileThereIsNoImage()
        {
            var activity = Launch();
            activity.FindViewById<ImageView>(Resource.Id.radarImage)
                .DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 150, 150, MetaKeyStates.None));

            Assert.Equal("0", Saved("rectangleX1"));
        }

        [Fact]
        public void LoadingStopsAtTheFirstValueThatFails()
        {
            NewPersonalFolder(saved =>
            {
                saved.rectangleX1 = 40;
                saved.MajorRainActivity = false;
                saved.rainImage[0] = Decode(Radar(20, 10, SKColors.Black));
            });
            // With radarURLIndex removed, loading stops there. Earlier values such as rectangleX1
            // load, while MajorRainActivity and rainImage[0] keep their defaults.
            File.Delete(Path.Combine(folder, "radarURLIndex"));
            var service = new RainAlarmService();
            service.LoadSavedValues();

            Assert.Equal(40, service.rectangleX1);
            Assert.True(service.MajorRainActivity);
            Assert.Null(service.rainImage[0]);
        }

        [Fact]
        public void SavingNoBitmapDeletesTheStoredOne()
        {
            NewPersonalFolder();
            SaveAndLoad.SaveBitmap("rainImage0", Decode(Radar(20, 10, SKColors.Black)));
            Assert.NotNull(SaveAndLoad.LoadBitmap("rainImage0"));

            // Saving null deletes the stored file, so a later load returns null.
            SaveAndLoad.SaveBitmap("rainImage0", null);

            Assert.False(File.Exists(Path.Combine(folder, "rainImage0")));
            Assert.Null(SaveAndLoad.LoadBitmap("rainImage0"));
        }
    }
}
