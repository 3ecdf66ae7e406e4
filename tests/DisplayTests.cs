/*
 * Drives a kiosk through whole display sessions on screen 0 and checks the scene at set moments:
 * the tap transition, themes coming out, contents and back, the universe fan, languages, idle
 * closing and the connecting lines. Each test builds its own Kiosk, feeds it key, click, drag and
 * wait commands, then looks objects up by name among the active ones, so a null Find means the
 * object is gone or hidden. Positions are compared with Near, so a position within one unit of the
 * expected one passes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>A product line's display on its screen.</summary>
    public class DisplayTests
    {
        [Fact]
        public void ATapOnAFlowerPlaysItsTransitionAndOpensTheDisplay()
        {
            using var k = new Kiosk();
            // Times add up from the tap: 0.7 s here, then 1.1 s, 3.1 s and 4.6 s at the later
            // checks, each the moment a stage is expected to have arrived.
            k.Run("key Space", "wait 2", "click Gamme_0", "wait 0.7");
            var transition = Kiosk.Find<FlowerInteraction>("Flower1").transition;
            Assert.True(transition.gameObject.activeInHierarchy);
            // Gamme_1 has started fading while Gamme_3 keeps full alpha, and taps on screen 0 stay
            // off until the display has fully come out, checked again at 4.6 s.
            Assert.True(Kiosk.Find<CanvasGroup>("Gamme_1").alpha < 1);
            Assert.Equal(1f, Kiosk.Find<CanvasGroup>("Gamme_3").alpha);
            Assert.False(RenderManager.Instance.IsClickEnabled(0));

            k.Run("wait 0.4");
            // By 1.1 s the menu tile is gone and the first theme is out but the third is not yet,
            // so themes arrive one after another.
            Assert.Null(Kiosk.Find("Gamme_0"));
            Assert.Equal("Product line 1", Kiosk.Find("ProductLine_1").GetComponentInChildren<Text>().text);
            Assert.NotNull(Kiosk.Find("Theme_1_1"));
            Assert.Null(Kiosk.Find("Theme_1_3"));

            k.Run("wait 2");
            Assert.NotNull(Kiosk.Find("Theme_1_3"));
            Assert.Null(Kiosk.Find("ChangeUniverse(Clone)"));
            k.Run("wait 1.5");
            Assert.NotNull(Kiosk.Find("ChangeUniverse(Clone)"));
            // Two language buttons, one per language in the data's list (en and fr).
            Assert.Equal(2, Kiosk.Count("LanguageButton(Clone)"));
            Assert.True(RenderManager.Instance.IsClickEnabled(0));
            Assert.Equal(new Vector3(-1520, -60, 0), Kiosk.Find("Theme_1_1").transform.position, new Near());
        }

        [Fact]
        public void ATapOnAThemeOpensItsContentsAndTheBackButtonReturns()
        {
            using var k = new Kiosk();
            k.OpenProductLine(0);
            // Opening Theme_1_1 sends its siblings aside: Theme_1_2 shrinks to a tenth and fades
            // out at the far left, while Theme_1_3 moves up beside the contents.
            k.Run("click Theme_1_1", "wait 4");
            var back = Kiosk.Find("Theme_1_2").transform;
            Assert.Equal(new Vector3(-1800, 180, 0), back.position, new Near());
            Assert.Equal(new Vector3(-120, 180, 0), Kiosk.Find("Theme_1_3").transform.position, new Near());
            Assert.Equal(0.1f, back.localScale.x, 3);
            Assert.Equal(0f, back.GetComponent<CanvasGroup>().alpha);
            Assert.Equal("Content 1.1.2", Kiosk.Find("Content_1_1_2").GetComponentInChildren<Text>().text);
            Assert.NotNull(Kiosk.Find("BackButton(Clone)"));
            Assert.Equal("Theme 1.1", Kiosk.TextOf("SubTitle2"));
            // An item drifts around where it settled, never farther than the wiggle distance.
            Assert.NotNull(Kiosk.Find<Wiggle>("Content_1_1_2"));
            Assert.InRange(Vector3.Distance(Kiosk.Find("Content_1_1_2").transform.position, new Vector3(-620, -30, 0)), 0, 0.51f);

            // Back removes every content and the back button and returns Theme_1_2 to full alpha
            // at its own place, (-960, -110, 0).
            k.Run("click BackButton(Clone)", "wait 3");
            Assert.Equal(0, Kiosk.Count("Content_1_1_2"));
            Assert.Null(Kiosk.Find("BackButton(Clone)"));
            Assert.Equal(1f, Kiosk.Find<CanvasGroup>("Theme_1_2").alpha);
            Assert.Equal(new Vector3(-960, -110, 0), Kiosk.Find("Theme_1_2").transform.position, new Near());

            // A theme of one content opens it at once: a lone image still shows as a slide.
            k.Run("click Theme_1_2", "wait 4");
            Assert.NotNull(Kiosk.Find("SlideShow(Clone)"));
            // 600 matches the header width of slides/slide1.png, 600 by 400.
            Assert.Equal(600, Kiosk.Find<RawImage>("SlideImage").texture.width);
        }

        [Fact]
        public void ADisplayLeavesTheOtherScreensMenuUsable()
        {
            using var k = new Kiosk();
            k.OpenProductLine(0);
            // Screen 0's slides beside its slideshow's view take no taps of screen 1.
            k.Run("click Theme_1_1", "wait 4", "click Content_1_1_1", "wait 3", "click Gamme_3", "wait 6");
            Assert.NotNull(Kiosk.Find("ProductLine_1"));
            Assert.NotNull(Kiosk.Find("ProductLine_4"));
            // The second active Title_4 has a positive x, so it stands on the other screen.
            Assert.True(Kiosk.Find("Title_4", 1).transform.position.x > 0);
        }

        [Fact]
        public void TheChangeUniverseButtonFansOutAndSwitchesOnTheSameScreen()
        {
            using var k = new Kiosk();
            k.OpenProductLine(0);
            k.Run("click ChangeUniverse(Clone)", "wait 2");
            Assert.Equal(5, Kiosk.Count("UniverseButton(Clone)"));
            Assert.Equal("Product line 4", Kiosk.TextOf("UniverseTitle", 3));
            // (-1800, -250) is a point on the filter away from the buttons; tapping there folds
            // the fan back.
            k.Run("click -1800,-250", "wait 2");
            Assert.Equal(0, Kiosk.Count("UniverseButton(Clone)"));
            // A tap on the filter while the fan still opens closes what is out.
            k.Run("click ChangeUniverse(Clone)", "wait 0.15", "click -1800,-250", "wait 2");
            Assert.Equal(0, Kiosk.Count("UniverseButton(Clone)"));

            k.Run("click ChangeUniverse(Clone)", "wait 2", "click UniverseButton(Clone) 3", "wait 8");
            Assert.Null(Kiosk.Find("ProductLine_1"));
            Assert.NotNull(Kiosk.Find("ProductLine_4"));
            Assert.True(Kiosk.Find("Theme_4_2").transform.position.x < 0);
            Assert.Null(Kiosk.Find("Gamme_0"));
        }

        [Fact]
        public void ALanguageChoiceRelocalizesThatScreenOnly()
        {
            using var k = new Kiosk();
            k.OpenProductLine(0);
            // Button 1 is French, the second entry of the language list.
            k.Run("click Theme_1_1", "wait 4", "click LanguageButton(Clone) 1", "wait 0.5");
            Assert.Equal("Gamme de produits 1", Kiosk.Find("ProductLine_1").GetComponentInChildren<Text>().text);
            // Title_3 belongs to screen 1's menu, which stays English.
            Assert.Equal("Product line 4", Kiosk.Find("Title_3").GetComponentInChildren<Text>().text);
            // The chosen language's name turns white while the other's does not.
            Assert.Equal(Color.white, Kiosk.Find("LanguageName", 1).GetComponent<Text>().color);
            Assert.NotEqual(Color.white, Kiosk.Find("LanguageName", 0).GetComponent<Text>().color);
            // Texts hidden at the choice follow it too.
            k.Run("click BackButton(Clone)", "wait 3");
            Assert.Equal("Thème 1.1", Kiosk.Find("Theme_1_1").GetComponentInChildren<Text>().text);

            // The subtitles follow the screen's language.
            k.Run("click Theme_1_3", "wait 4", "click Content_1_3_1", "wait 1.5");
            // The cue shown 1.5 s into the video is the French one.
            Assert.Equal("Premier sous-titre", Kiosk.TextOf("Subtitles"));
        }

        [Fact]
        public void AnIdleDisplayClosesBackToItsScreensMenu()
        {
            using var k = new Kiosk(data =>
            {
                // The data's 30 s display limit and 20 s menu limit become 10 and 6 so the test
                // can outlast both.
                Kiosk.Edit(data, "settings.json", "\"timeBeforeGammeExit\": 30", "\"timeBeforeGammeExit\": 10");
                Kiosk.Edit(data, "settings.json", "\"timeBeforeMainMenuExit\": 20", "\"timeBeforeMainMenuExit\": 6");
            });
            k.OpenProductLine(0);
            // At 10 s after the tap (6 from OpenProductLine plus 4) the display is still open,
            // although the 6 s menu limit has passed.
            k.Run("wait 4");
            Assert.NotNull(Kiosk.Find("ProductLine_1"));
            // While the display is open the menu's own countdown is held.
            Assert.Null(Kiosk.Find("Intro"));
            k.Run("wait 8");
            Assert.Null(Kiosk.Find("ProductLine_1"));
            Assert.NotNull(Kiosk.Find("Gamme_0"));
            Assert.True(RenderManager.Instance.IsClickEnabled(0));
            k.Run("wait 2", "click Gamme_1", "wait 6");
            Assert.NotNull(Kiosk.Find("ProductLine_2"));
        }

        [Fact]
        public void LinesRunFromItemsToAnchorsAndTheBackgroundFadesUnderADisplay()
        {
            // The display limit drops to 8 s so its closing falls within the test.
            using var k = new Kiosk(data => Kiosk.Edit(data, "settings.json", "\"timeBeforeGammeExit\": 30", "\"timeBeforeGammeExit\": 8"));
            k.Run("key Space", "wait 2", "click Gamme_0", "wait 2");
            var theme = Kiosk.Find("Theme_1_1").transform;
            // Exactly one line in use targets the first theme; Single fails if there are none or
            // several.
            var line = LineManager.Instance.UsedLines.Single(l => l.target == theme);
            Assert.Equal("Title_1", line.anchor.name);
            Assert.Equal(theme.position.x, line.transform.position.x, 3);
            // The last child is the main segment: its z scale equals the anchor-to-line distance
            // to one decimal, so the segment spans the gap.
            var mainLine = line.transform.GetChild(line.transform.childCount - 1);
            Assert.Equal(Vector3.Distance(line.anchor.position, line.transform.position), mainLine.localScale.z, 1);
            Assert.True(line.includeBranches);
            // Screen 0's background lines are faded to 0 under the display while screen 1's stay
            // at 1, and the first line's background material carries the same 0.
            Assert.Equal(0f, LineManager.Instance.screenBgLinesOpacity.x);
            Assert.Equal(1f, LineManager.Instance.screenBgLinesOpacity.y);
            var background = LineManager.Instance.UsedLines[0].transform.GetChild(0).GetComponent<Renderer>().sharedMaterial;
            Assert.Equal(0f, background.GetFloat("_StartOpacity"));

            k.Run("wait 3");
            // Three seconds later the line has dropped its branches.
            Assert.False(line.includeBranches);
            k.Run("wait 10");
            // At 15 s after the tap, past the 8 s limit, the display is gone and the background
            // opacity is back to 1 in both places.
            Assert.Null(Kiosk.Find("ProductLine_1"));
            Assert.Equal(1f, LineManager.Instance.screenBgLinesOpacity.x);
            Assert.Equal(1f, background.GetFloat("_StartOpacity"));
        }
    }

    /// <summary>
    /// Vector equality within a distance of one unit.
    /// </summary>
    class Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1f;
        /// <summary>
        /// A constant hash puts every vector in one bucket, so Equals alone decides; a per-value
        /// hash would keep near vectors apart.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }
}
