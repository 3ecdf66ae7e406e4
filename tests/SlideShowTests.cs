using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Slideshows of images, videos and 360 views.</summary>
    public class SlideShowTests
    {
        static Kiosk OpenContent(int theme, string content)
        {
            var k = new Kiosk();
            k.OpenProductLine(0);
            k.Run("click Theme_1_" + theme, "wait 4", "click " + content, "wait 3");
            return k;
        }

        [Fact]
        public void ASlideShowOfImagesMovesByButtonsThumbnailsAndDragsAndCloses()
        {
            using var k = OpenContent(1, "Content_1_1_2");
            Assert.Equal("Content 1.1.2", Kiosk.TextOf("SlideShowTitle"));
            Assert.Equal(2, Kiosk.Count("Slide(Clone)"));
            Assert.Equal(2, Kiosk.Count("Thumb(Clone)"));
            Assert.Equal(600, Kiosk.Find<RawImage>("SlideImage").texture.width);
            Assert.NotNull(Kiosk.Find("Filter_0(Clone)"));
            // The first slide has no Previous button.
            Assert.Equal("Slide 1", Kiosk.TextOf("SlideTitle"));
            Assert.Null(Kiosk.Find("Previous"));

            k.Run("click Next", "wait 0.5");
            Assert.Equal("Slide 2", Kiosk.TextOf("SlideTitle"));
            // Slide 2's image moves to x -960, the spot slide 1 takes back below, and its thumb
            // turns white.
            Assert.Equal(-960, Kiosk.Find("SlideImage", 1).transform.position.x, 0);
            Assert.Equal(Color.white, Kiosk.Find<RawImage>("Thumb(Clone)", 1).color);
            k.Run("click Thumb(Clone) 0", "wait 0.5");
            Assert.Equal("Slide 1", Kiosk.TextOf("SlideTitle"));
            Assert.Equal(-960, Kiosk.Find("SlideImage").transform.position.x, 0);

            // A 600-unit drag to the left moves on to slide 2 as Next did.
            k.Run("drag ScrollView -600 0", "wait 2");
            Assert.Equal("Slide 2", Kiosk.TextOf("SlideTitle"));
            Assert.Equal(-960, Kiosk.Find("SlideImage", 1).transform.position.x, 0);

            k.Run("click Exit", "wait 2");
            Assert.Null(Kiosk.Find("SlideShow(Clone)"));
            Assert.Null(Kiosk.Find("Filter_0(Clone)"));
            // Closing also removes the filter and brings the theme's contents back to full alpha.
            Assert.Equal(1f, Kiosk.Find<CanvasGroup>("Content_1_1_1").alpha);
        }

        [Fact]
        public void ATapOnTheFilterClosesTheSlideShow()
        {
            using var k = OpenContent(1, "Content_1_1_2");
            // (-1800, -250) lies on the filter outside the slideshow.
            k.Run("click -1800,-250", "wait 2");
            Assert.Null(Kiosk.Find("SlideShow(Clone)"));
        }

        [Fact]
        public void AVideoSlidePlaysWithProgressAndSubtitlesAndClosesAtItsEnd()
        {
            using var k = OpenContent(1, "Content_1_1_1");
            // A flick selects the next slide at once; the tapped slide is the one that plays.
            k.Run("click Thumb(Clone) 2", "wait 1", "drag ScrollView -300 0", "click SlideImage 2", "wait 1.2");
            var panel = Kiosk.Find<VideoPanelController>("VideoPanel(Clone)");
            var video = panel.GetComponent<MediaPlayerCtrl>();
            // The clip lasts 3000 ms.
            Assert.Equal(3000, video.GetDuration());
            // The bar follows the clip, read a frame before it moves on.
            Assert.InRange(panel.progress.fillAmount, video.GetSeekPosition() / 3000f - 0.02f, video.GetSeekPosition() / 3000f);
            // 1.2 s into 3 s is 0.4, inside 0.2 to 0.5.
            Assert.InRange(panel.progress.fillAmount, 0.2f, 0.5f);
            Assert.Equal("First subtitle", panel.srtText.text);
            // The panel is enlarged by 540/400, that is 1.35.
            Assert.Equal(540f / 400, panel.transform.localScale.y, 2);
            k.Run("wait 0.5");
            // By 1.7 s the first cue is over and the text is empty rather than null.
            Assert.Equal("", panel.srtText.text);
            // The clip ends, the panel shrinks back in enlargeTime, then fades out.
            k.Run("wait 3");
            // The panel is gone after the clip, but its slideshow stays.
            Assert.Null(Kiosk.Find("VideoPanel(Clone)"));
            Assert.NotNull(Kiosk.Find("SlideShow(Clone)"));
            // A tap on the darkened area around it closes it too.
            k.Run("click Thumb(Clone) 2", "wait 1", "click SlideImage 2", "wait 1.2", "click -1850,-250", "wait 2.5");
            Assert.Null(Kiosk.Find("VideoPanel(Clone)"));
        }

        [Fact]
        public void AContentOfOneVideoOpensStraightIntoItAndLeavesWithIt()
        {
            using var k = OpenContent(3, "Content_1_3_1");
            Assert.NotNull(Kiosk.Find("VideoPanel(Clone)"));
            // No slides are built, and the slideshow stays dimmed at alpha 0.2 behind the video.
            Assert.Equal(0, Kiosk.Count("Slide(Clone)"));
            Assert.Equal(0.2f, Kiosk.Find<CanvasGroup>("SlideShow(Clone)").alpha, 2);
            k.Run("wait 4");
            // Four seconds on, the video's end has closed the whole slideshow.
            Assert.Null(Kiosk.Find("SlideShow(Clone)"));
        }

        [Fact]
        public void A360ImageShowsOnTheRigTurnsWithADragAndA360VideoPlaysThere()
        {
            using var k = OpenContent(1, "Content_1_1_1");
            k.Run("click Thumb(Clone) 3", "wait 1", "click SlideImage 3", "wait 2");
            var sphere = Kiosk.Find<Renderer>("Sphere");
            // The 360 image puts a 2000-wide texture on the sphere with _Y at 1, and the view
            // shown on the panel is 960 wide.
            Assert.Equal(2000, sphere.sharedMaterial.mainTexture.width);
            Assert.Equal(1f, sphere.sharedMaterial.GetFloat("_Y"));
            Assert.Equal(960, Kiosk.Find<RawImage>("Panel360(Clone)").texture.width);
            var camera = Kiosk.Find("Camera360").transform;
            // 96 is a tenth of the 960-wide view; the expected 351 is -9 wrapped, so
            // degreesPerView here is 90 and the turn runs against the drag.
            k.Run("drag Panel360(Clone) 96 0");
            // A tenth of the view's width turns it by a tenth of degreesPerView.
            Assert.Equal(360 - 9f, camera.localRotation.eulerAngles.y, 1);
            // Exit takes down both the panel and the rig.
            k.Run("click Panel360Exit", "wait 2");
            Assert.Null(Kiosk.Find("Panel360(Clone)"));
            Assert.Null(Kiosk.Find("Rig360(Clone)"));

            k.Run("click Next", "wait 1", "click SlideImage 4", "wait 1");
            sphere = Kiosk.Find<Renderer>("Sphere");
            // The 360 video gives a 200-wide texture, _Y at 0 and a running progress bar, and
            // three seconds later it has ended and closed.
            Assert.Equal(200, sphere.sharedMaterial.mainTexture.width);
            Assert.Equal(0f, sphere.sharedMaterial.GetFloat("_Y"));
            Assert.True(Kiosk.Find<Image>("Progress").fillAmount > 0);
            k.Run("wait 3");
            Assert.Null(Kiosk.Find("Panel360(Clone)"));
        }

        [Fact]
        public void TheDeveloperChecksRoundTripAPointAndOpenASlideShow()
        {
            using var k = new Kiosk();
            // The log must hold simple written back exactly, and json fills simple2, whose size,
            // left out, comes back as 100.
            k.Run("add TestLoadingJson simple={\"point\":{\"x\":3,\"y\":4,\"size\":5}} json={\"point\":{\"x\":6,\"y\":7}}", "wait 0.1");
            Assert.True(k.Logged("{\"point\":{\"x\":3,\"y\":4,\"size\":5}}"));
            var check = Kiosk.Find<TestLoadingJson>("TestLoadingJson");
            Assert.Equal((6, 7, 100), (check.simple2.point.x, check.simple2.point.y, check.simple2.point.size));

            k.Run("add SlideShowUnitTest ctrl=SlideShow c={\"title\":\"contentTitle2.1.1\",\"slideList\":[{\"title\":\"slideTitle1\",\"path\":\"slides/slide1.png\",\"thumbPath\":\"thumbs/thumb1.png\",\"type\":\"img\"},{\"title\":\"slideTitle2\",\"path\":\"slides/slide2.jpg\",\"type\":\"img\"}]}", "wait 0.4");
            // At 0.4 s no slide is built yet; by 0.9 s the title key is localized and both slides
            // exist.
            Assert.Null(Kiosk.Find("Slide(Clone)"));
            k.Run("wait 0.5");
            Assert.Equal("Content 2.1.1", Kiosk.TextOf("SlideShowTitle"));
            Assert.Equal(2, Kiosk.Count("Slide(Clone)"));
        }
    }
}
