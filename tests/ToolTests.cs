/*
 * Drives a scripted Kiosk harness with "wait", "key", "add" and "click" commands, then checks
 * engine singletons, files written into the kiosk's data folder, and its log. Each Kiosk is held
 * by a using declaration, so it is disposed when its test ends. The timer test skips the harness:
 * it resets the Engine clock and advances it by hand.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The debugging and developer tools, handles and timers.</summary>
    public class ToolTests
    {
        [Fact]
        public void ShiftSReloadsTheFilesAndShiftRShrinksTheLargeImages()
        {
            using var k = new Kiosk();
            k.Run("wait 1");
            Kiosk.Edit(k.Data, "settings.json", "\"timeBeforeGammeExit\": 30", "\"timeBeforeGammeExit\": 44");
            Kiosk.Edit(k.Data, "loc_en.json", "\"Product line 1\"", "\"Kitchens\"");
            Kiosk.Edit(k.Data, "layout.json", "\"x\": 1820", "\"x\": 1700");
            File.WriteAllText(Path.Combine(k.Data, "lines.json"), "[{\"start\":{\"x\":0,\"y\":0},\"end\":{\"x\":100,\"y\":100}}]");
            // Plain S must not reload, so the edited timeout still reads 30; only Shift+S picks up
            // 44 along with the other edited files.
            k.Run("key S");
            Assert.Equal(30, Main.Instance.settings.timeBeforeGammeExit);
            k.Run("key LeftShift+S", "wait 0.1");
            Assert.Equal(44, Main.Instance.settings.timeBeforeGammeExit);
            Assert.Equal("Kitchens", Kiosk.TextOf("TitleText"));
            Assert.Equal(1700, LayoutGridManager.Instance.changeUniverseButton.x);
            Assert.Single(LineManager.Instance.UsedLines);

            // After Shift+R, big.jpg reads 700x500 and big.png 675x540, small.png keeps 300x200,
            // and the pano under a folder named 360 keeps 2000x1000 and is logged as skipped.
            k.Run("key LeftShift+R");
            var img = Path.Combine(k.Data, "img");
            Assert.Equal("700,500", ImageUtils.ImageUtils.GetDimensions(Path.Combine(img, "big.jpg")).ToString());
            Assert.Equal("675,540", ImageUtils.ImageUtils.GetDimensions(Path.Combine(img, "big.png")).ToString());
            Assert.Equal("300,200", ImageUtils.ImageUtils.GetDimensions(Path.Combine(img, "small.png")).ToString());
            Assert.Equal("2000,1000", ImageUtils.ImageUtils.GetDimensions(Path.Combine(img, "360", "pano.jpg")).ToString());
            // The resized JPEG must still decode as an image.
            Assert.True(new Texture2D(1, 1).LoadImage(File.ReadAllBytes(Path.Combine(img, "big.jpg"))));
            Assert.True(k.Logged("Won't resize file that contains '360'"));
        }

        [Fact]
        public void DescFixerWritesAKeyForEveryTitleAndTheKeyedCampaign()
        {
            // The setup callback edits campaign.json before the kiosk starts, swapping a key-style
            // title for literal text.
            using var k = new Kiosk(data => Kiosk.Edit(data, "campaign.json", "\"title\": \"themeTitle1.2\"", "\"title\": \"Ovens|and hobs\""));
            k.Run("add DescFixer path=$data/campaign.json", "wait 0.1");
            var table = JsonConvert.DeserializeObject<LocalizationData>(File.ReadAllText(Path.Combine(k.Data, "generated_localization.json")));
            Assert.Equal("en", table.language);
            // The literal text is stored under the key "themeTitle1.2", while generated_desc.json
            // puts that key back in place of the text.
            Assert.Equal("Ovens|and hobs", table.entries.Single(e => e.key == "themeTitle1.2").value);
            Assert.Contains(table.entries, e => e.key == "slideTitle1.1.1.5");
            var keyed = JsonConvert.DeserializeObject<Campaign>(File.ReadAllText(Path.Combine(k.Data, "generated_desc.json")));
            Assert.Equal("themeTitle1.2", keyed.productLineList[0].themeList[1].title);
            // Fields that are not titles, such as slide paths, are carried over unchanged.
            Assert.Equal("slides/slide1.png", keyed.productLineList[0].themeList[0].contentList[0].slideList[0].path);
        }

        [Fact]
        public void APlaceholderCampaignGetsItsTitlesSlidesAndIconFiles()
        {
            // With generate set, the kiosk builds placeholder campaign data.
            using var k = new Kiosk(generate: true);
            k.Run("wait 0.1");
            var lines = ContentDesc.Instance.desc.productLineList;
            Assert.Equal("ProductLine 3", lines[2].title);
            var contents = lines.SelectMany(l => l.themeList).SelectMany(t => t.contentList).ToList();
            // Thirty contents are counted across every theme of every product line.
            Assert.Equal(30, contents.Count);
            foreach (var content in contents)
            {
                Assert.InRange(content.slideList.Count, 2, 4);
                Texture loaded = null;
                // The width check below needs the callback to have run by the time LoadImage
                // returns.
                AssetLoader.Instance.LoadImage(AssetLocator.ResolvePath("$data/" + content.iconPath), (o, id) => loaded = o as Texture);
                Assert.InRange(loaded.width, 400, 800);
            }
            // Space followed by a click on Gamme_0 opens the first product line, so its theme
            // icons are shown.
            k.Run("key Space", "wait 2", "click Gamme_0", "wait 6");
            // The display runs on it: each theme shows its first content's written icon.
            Assert.InRange(Kiosk.Find<UnityEngine.UI.RawImage>("Theme_1_2").texture.width, 400, 800);
        }

        [Fact]
        public void HandlesAreFoundByNameInTheirObjectsSpace()
        {
            using var k = new Kiosk();
            k.Run("add MonoBehaviourWithHandles handles=[{\"name\":\"top\",\"position\":{\"x\":0,\"y\":10,\"z\":0},\"scale\":2}]");
            var handles = Kiosk.Find<MonoBehaviourWithHandles>("MonoBehaviourWithHandles");
            handles.transform.localPosition = new Vector3(100, 50, 0);
            handles.transform.localScale = 2 * Vector3.one;
            // The handle's local offset (0,10,0) is multiplied by the object's scale of 2, giving
            // (0,20,0), and then added to (100,50,0), giving (100,70,0).
            Assert.Equal(new Vector3(100, 70, 0), handles.GetPositioner("top").WorldPosition);
            var helper = handles.GetPositionerTransform("top");
            // The helper transform sits at the same point, and its localScale comes from the
            // handle's scale.
            Assert.Equal((new Vector3(100, 70, 0), 2f), (helper.position, helper.localScale.x));
            // An unknown name returns null and writes a log message instead of throwing.
            Assert.Null(handles.GetPositioner("bottom"));
            Assert.True(k.Logged("Can't find positioner: bottom"));
        }

        [Fact]
        public void TimersCountOnTheGameClockAndDisplayMinutesSecondsAndMilliseconds()
        {
            // Resets the game clock so both timers start from zero.
            Engine.Reset();
            var countDown = new CountDownTimer(1f);
            int finished = 0;
            countDown.OnFinished += () => finished++;
            countDown.Start();
            var forward = new ForwardTimer();
            forward.Start();
            Engine.Run(0.9f);
            Assert.False(countDown.CheckFinished());
            // After 0.9 s of a 1 s countdown, 0.1 s remains, shown as
            // minutes:seconds:milliseconds.
            Assert.Equal("0:00:100", countDown.Display());
            Engine.Run(0.2f);
            Assert.True(countDown.CheckFinished());
            // CheckFinished reports true only once, and OnFinished has fired once.
            Assert.False(countDown.CheckFinished());
            Assert.Equal(1, finished);
            countDown.Restart();
            Engine.Run(1.1f);
            Assert.True(countDown.CheckFinished());
            Assert.Equal(2, finished);

            // The forward timer has run 0.9 + 0.2 + 1.1 = 2.2 s. Stop freezes it, so the next
            // second is not counted; the comparison uses one decimal place.
            forward.Stop();
            Engine.Run(1f);
            Assert.Equal(2.2f, forward.Current, 1);
            // Restart sets the timer back to zero and keeps it running.
            forward.Restart();
            Engine.Run(0.5f);
            Assert.Equal(0.5f, forward.Current, 1);
            // 75.042 s splits into 1 minute, 15 seconds and 042 milliseconds.
            Assert.Equal("1:15:042", Timer.Display(75.042f));
            Assert.Equal("0:05:300", Timer.Display(5.3f));
        }
    }
}
