/*
 * Checks the building blocks one by one, mostly by calling the managers of a running Kiosk
 * directly: path resolving and failed loads, SRT lookups, colour strings, image headers, grid
 * choice, the line pool and localization fallbacks. SRT reading, colours and image sizes need no
 * scene and read the packaged data folder or plain strings.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules that the program rests on: loading, subtitles, colours, image headers, the layout's
    /// grids, the line pool and the languages.</summary>
    public class RuleTests
    {
        [Fact]
        public void PathsResolveInsideTheDataFolderAndAFailedLoadCallsBackWithNull()
        {
            using var k = new Kiosk();
            // A $data prefix and a bare relative name both land in the data copy, while an
            // absolute path is left as it is.
            Assert.Equal(Path.Combine(k.Data, "settings.json"), AssetLocator.ResolvePath("$data/settings.json"));
            Assert.Equal(Path.Combine(k.Data, "campaign.json"), AssetLocator.ResolvePath("campaign.json"));
            Assert.Equal("/tmp/elsewhere.json", AssetLocator.ResolvePath("/tmp/elsewhere.json"));

            // Non-null starting values, so Null below proves each callback ran and passed null;
            // the asserts follow the calls at once, so the callbacks must have run by then.
            object text = "", image = "";
            AssetLoader.Instance.LoadString(AssetLocator.ResolvePath("missing.json"), (o, id) => text = o);
            // A JSON file is not an image, so this load fails and logs.
            AssetLoader.Instance.LoadImage(AssetLocator.ResolvePath("settings.json"), (o, id) => image = o);
            Assert.Null(text);
            Assert.Null(image);
            Assert.True(k.Logged("Can't load image"));
        }

        [Fact]
        public void SubtitlesGiveTheCueOnScreenAndNothingBetweenCues()
        {
            var srt = new SRTReader(Path.Combine(Player.Scene.DefaultDataFolder(), "video", "clip_en.srt"));
            // Times are milliseconds into the clip: before the first cue, inside it, in the gap,
            // inside the second with its lines joined by a newline, and after the last.
            Assert.Null(srt.Read(200));
            Assert.Equal("First subtitle", srt.Read(500));
            Assert.Null(srt.Read(1500));
            Assert.Equal("Second subtitle\non two lines", srt.Read(2799));
            Assert.Null(srt.Read(5000));
        }

        [Fact]
        public void ColoursParseWithAndWithoutAlpha()
        {
            // FF, 80 and 00 give 1, 128/255 and 0, with alpha 1 when it is left out.
            Assert.Equal(new Color(1, 128 / 255f, 0, 1), JTypeParsing.ParseColor("#FF8000"));
            // An alpha of 80 is 128/255, about 0.502, hence the tolerant comparison with 0.5.
            Assert.Equal(new Color(0, 0, 1, 0.5f), JTypeParsing.ParseColor("#0000FF80"), new ColorNear());
            // The three-digit short form is refused.
            Assert.Throws<System.FormatException>(() => JTypeParsing.ParseColor("#F80"));
        }

        [Fact]
        public void ImageSizesComeFromPngAndJpegHeadersAndOtherFilesThrow()
        {
            var data = Player.Scene.DefaultDataFolder();
            // Sizes print as width,height.
            Assert.Equal("600,400", ImageUtils.ImageUtils.GetDimensions(Path.Combine(data, "slides", "slide1.png")).ToString());
            Assert.Equal("640,360", ImageUtils.ImageUtils.GetDimensions(Path.Combine(data, "slides", "slide2.jpg")).ToString());
            Assert.ThrowsAny<System.Exception>(() => ImageUtils.ImageUtils.GetDimensions(Path.Combine(data, "settings.json")));
        }

        [Fact]
        public void TheGridForACountIsTheExactOneElseTheFirstLarger()
        {
            using var k = new Kiosk();
            // With 3 images the 3-place grid is exact; with 1 the first larger grid, of 2 places,
            // is taken, while Layout(2, 1) has an exact one; 4 finds nothing larger and gives
            // null.
            Assert.Equal(3, LayoutGridManager.Instance.Layout(1, 3).imagePositions.Length);
            Assert.Equal(2, LayoutGridManager.Instance.Layout(1, 1).imagePositions.Length);
            Assert.Single(LayoutGridManager.Instance.Layout(2, 1).imagePositions);
            Assert.Null(LayoutGridManager.Instance.Layout(1, 4));
        }

        [Fact]
        public void APushedLineIsReusedAsItsTemplateMadeIt()
        {
            using var k = new Kiosk();
            // A short wait lets the managers start before they are called.
            k.Run("wait 0.1");
            var line = LineManager.Instance.PopLine(1);
            line.includeBranches = false;
            line.lineOpacity = 0.3f;
            line.target = Kiosk.Find("Gamme_0").transform;
            // Pushing deactivates the line and takes it out of UsedLines.
            LineManager.Instance.PushLine(line);
            Assert.False(line.gameObject.activeSelf);
            Assert.DoesNotContain(line, LineManager.Instance.UsedLines);

            // Popping the same template hands the same object back, active again with its
            // template's values restored; another template gives a different object.
            var again = LineManager.Instance.PopLine(1);
            Assert.Same(line, again);
            Assert.True(again.gameObject.activeSelf);
            Assert.Contains(again, LineManager.Instance.UsedLines);
            Assert.True(again.includeBranches);
            Assert.Equal(1f, again.lineOpacity);
            Assert.Null(again.target);
            Assert.NotSame(line, LineManager.Instance.PopLine(2));
        }

        [Fact]
        public void AnUnknownLanguageIsRefusedAndAnUnknownKeyShowsAsItself()
        {
            using var k = new Kiosk();
            k.Run("wait 0.1");
            var localization = LocalizationManager.Instance;
            Assert.Equal(new[] { "en", "fr" }, localization.GetLanguageList());
            Assert.Equal("Français", localization.GetLanguageName("fr"));
            // Screen 1 asks for German, which is not in the list, so both screens stay English and
            // the refusal is logged.
            localization.SetLanguage(1, "de");
            Assert.Equal(new[] { "en", "en" }, localization.currentLanguage);
            Assert.True(k.Logged("Unknown language: de"));
            // A key with no entry comes back unchanged, and an unknown language code serves as its
            // own name.
            Assert.Equal("Plain title", localization.Get("Plain title", "fr"));
            Assert.Equal("gammeTitle1", localization.Get("gammeTitle1", "de"));
            Assert.Equal("de", localization.GetLanguageName("de"));
        }
    }

    class ColorNear : System.Collections.Generic.IEqualityComparer<Color>
    {
        /// <summary>
        /// The absolute channel differences, summed, must stay under 0.01; the constant hash leaves
        /// the decision to Equals.
        /// </summary>
        public bool Equals(Color a, Color b) => Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < 0.01f;
        public int GetHashCode(Color c) => 0;
    }
}
