/*
 * Covers the kiosk before and around its menu: start-up loading and the intro video, sensor
 * messages sent over UDP, keyboard input, flowers owned by tiles, automatic highlights without
 * sensors and the menu's idle return. Sensor tests send a datagram to the Kiosk's port and then
 * step the scene until the log shows the message was read, since it arrives outside the scene's
 * own commands. Hovered reads a flower's state by line index, with flowers numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Start-up, the ways into the menu, and the menu itself.</summary>
    public class MenuTests
    {
        static bool Hovered(int gamme) => Kiosk.Find<FlowerInteraction>("Flower" + (gamme + 1)).Hover;

        static void Send(Kiosk k, string text, string logged)
        {
            using (var udp = new UdpClient())
                udp.Send(Encoding.UTF8.GetBytes(text), text.Length, new IPEndPoint(IPAddress.Loopback, k.Port));
            // Up to 100 rounds of 10 ms real time plus 0.04 s of scene time, about 1 s and 4 s at
            // most, until the message shows in the log.
            for (int i = 0; i < 100 && !k.Logged(logged); i++)
            {
                Thread.Sleep(10);
                k.Run("wait 0.04");
            }
            // Checked once more so a message that never got logged fails here.
            Assert.True(k.Logged(logged));
        }

        [Fact]
        public void StartUpLoadsTheDataAppliesTheScreenSizeAndLoopsTheIntro()
        {
            // The screen width and height in screen.json become 3000 and 500, which Screen must
            // then report.
            using var k = new Kiosk(data => Kiosk.Edit(data, "screen.json", "3840, \"height\": 540, \"fullscreen\": true", "3000, \"height\": 500, \"fullscreen\": true"));
            k.Run("wait 3");
            Assert.Equal(new[] { "$data/loc_en.json", "$data/loc_fr.json" }, Main.Instance.settings.localization);
            Assert.Equal(10, Kiosk.Find<FlowerInteraction>("Flower2").settings.loopEnd);
            Assert.Equal(5, ContentDesc.Instance.desc.productLineList.Count);
            Assert.Equal(new Vector3(-1520, 0, 0), Kiosk.Find("Gamme_0").transform.position);
            Assert.Equal(3, LineManager.Instance.UsedLines.Count);
            Assert.Equal("Product line 1", Kiosk.TextOf("TitleText"));
            Assert.Equal((3000, 500, true), (Screen.width, Screen.height, Screen.fullScreen));
            var intro = Kiosk.Find<MediaPlayerCtrl>("Intro");
            Assert.Equal(2000, intro.GetDuration());
            // Three seconds into a clip of two: it has started again.
            Assert.InRange(intro.GetSeekPosition(), 1, 1999);
            Assert.Equal(64, Kiosk.Find<RawImage>("Intro").texture.width);
        }

        [Fact]
        public void ASensorMessageOpensTheMenuAndHighlightsThatProductLine()
        {
            using var k = new Kiosk();
            k.Run("wait 2");
            Assert.NotNull(Kiosk.Find("Intro"));
            Send(k, "3", "received sensor message: 3");
            k.Run("wait 1");
            Assert.Null(Kiosk.Find("Intro"));
            Assert.True(Hovered(3));
            Assert.Equal(new Vector2(260, 260), Kiosk.Find<RawImage>("FlowerImage", 3).rectTransform.sizeDelta);
            Assert.False(Hovered(2));
        }

        [Fact]
        public void ASensorNumberOutOfRangeOnlyOpensTheMenuAndTextIsDropped()
        {
            using var k = new Kiosk();
            k.Run("wait 2");
            // Text that is not a number is logged and dropped without leaving the intro.
            Send(k, "hello", "received non int message");
            k.Run("wait 0.5");
            Assert.NotNull(Kiosk.Find("Intro"));
            // 9 is past the five lines (0 to 4), so the menu opens with no flower highlighted.
            Send(k, "9", "received sensor message: 9");
            k.Run("wait 1");
            Assert.Null(Kiosk.Find("Intro"));
            for (int i = 0; i < 5; i++) Assert.False(Hovered(i));
        }

        [Fact]
        public void TheKeyboardOpensTheMenuAndHighlightsALine()
        {
            using var k = new Kiosk();
            k.Run("wait 2", "key Space", "wait 1");
            Assert.Null(Kiosk.Find("Intro"));
            Assert.False(Hovered(2));
            k.Run("key E", "wait 0.5");
            Assert.True(Hovered(2));
            Assert.False(Hovered(0));

            // A highlight again while the magnifier still fades out keeps it shown.
            var magnifier = Kiosk.Find<FlowerInteraction>("Flower1").magnifier;
            // Setting outTime on the component fixes the fade-out at 1 s for the timing below.
            magnifier.outTime = 1;
            // The second A comes 1.9 s after the first; 0.6 s later the magnifier must still be
            // active at full scale.
            k.Run("wait 0.5", "key A", "wait 1.9", "key A", "wait 0.6");
            Assert.True(magnifier.gameObject.activeInHierarchy);
            Assert.Equal(1f, magnifier.transform.localScale.x);
        }

        [Fact]
        public void AProductLineOnBothScreensHoldsAFlowerOnEach()
        {
            using var k = new Kiosk();
            var menu = Kiosk.Find("Gamme_1").transform.parent;
            var second = UnityEngine.Object.Instantiate(Kiosk.Find<GammeController>("Gamme_1"));
            second.transform.SetParent(menu);
            second.anchorIndex = 1;
            // A flower of that line first in the menu, so the one that the first tile takes is last.
            var flower = UnityEngine.Object.Instantiate(Kiosk.Find("Flower2")).transform;
            flower.SetParent(menu);
            flower.SetSiblingIndex(0);
            k.Run("wait 1");
            var first = Kiosk.Find<GammeController>("Gamme_1");
            // After a second each tile has taken a flower of its own as its child, the first tile
            // included despite the extra flower placed ahead of it.
            Assert.Same(first.transform, first.Flower.transform.parent);
            Assert.Same(second.transform, second.Flower.transform.parent);
        }

        [Fact]
        public void WithoutSensorsTheVideoHandsOverAndTheMenuHighlightsEachLineInTurn()
        {
            using var k = new Kiosk(data =>
            {
                // Sensors off, the intro hands over after 2 s and highlights come every 1 s.
                Kiosk.Edit(data, "settings.json", "\"enableSensors\": true", "\"enableSensors\": false");
                Kiosk.Edit(data, "settings.json", "\"timeBeforeVideoExit\": 10", "\"timeBeforeVideoExit\": 2");
                Kiosk.Edit(data, "settings.json", "\"timeBetweenAutoTouchToExplore\": 2", "\"timeBetweenAutoTouchToExplore\": 1");
            });
            // At 1.8 s the intro is still on; by 2.2 s it has handed over to the menu.
            k.Run("wait 1.8");
            Assert.NotNull(Kiosk.Find("Intro"));
            k.Run("wait 0.4");
            Assert.Null(Kiosk.Find("Intro"));
            // Each line is highlighted a second after the one before, and enlarged in inTime.
            k.Run("wait 0.5");
            for (int i = 0; i < 5; i++)
            {
                k.Run("wait 1");
                Assert.True(Hovered(i), "line " + i);
                if (i + 1 < 5) Assert.False(Hovered(i + 1));
            }
        }

        [Fact]
        public void TheMenuPlacesLoopsHighlightsAndGoesBackToTheVideoWhenIdle()
        {
            // The menu's idle limit drops from 20 to 3 s.
            using var k = new Kiosk(data => Kiosk.Edit(data, "settings.json", "\"timeBeforeMainMenuExit\": 20", "\"timeBeforeMainMenuExit\": 3"));
            k.Run("wait 2", "key Space");
            Assert.Equal(new Vector3(640, 0, 0), Kiosk.Find("Gamme_3").transform.position);
            Assert.Equal(new Vector3(640, -200, 0), Kiosk.Find("Title_3").transform.position);
            Assert.Equal("Product line 4", Kiosk.TextOf("TitleText", 3));
            var loop = Kiosk.Find<FlowerInteraction>("Flower4").vLoop;
            var frames = new HashSet<int>();
            // 12 steps of 0.04 s cover 0.48 s; more than 5 distinct frames shows the loop is
            // animating, and its current image is the texture the flower shows.
            for (int i = 0; i < 12; i++)
            {
                k.Run("wait 0.04");
                frames.Add(loop.CurrentFrame);
            }
            Assert.True(frames.Count > 5);
            Assert.Same(loop.CurrentImage, Kiosk.Find<RawImage>("FlowerImage", 3).texture);

            var magnifier = Kiosk.Find<FlowerInteraction>("Flower1").magnifier.GetComponent<CanvasGroup>();
            Assert.Equal(0f, magnifier.alpha);
            // Once the lines have faded in and taken highlights again.
            k.Run("wait 1.2", "key A", "wait 0.5");
            Assert.Equal(1f, magnifier.alpha);
            Assert.Equal(new Vector2(260, 260), Kiosk.Find<RawImage>("FlowerImage").rectTransform.sizeDelta);

            // The highlight holds the countdown for 1.5 s; then 3 s without a touch.
            k.Run("wait 3.5");
            // Counting from the key A, the intro is not back at 4 s but is by 6 s, fitting 1.5 s
            // of hold plus 3 s idle, and the menu tiles are gone by then.
            Assert.Null(Kiosk.Find("Intro"));
            k.Run("wait 2");
            Assert.NotNull(Kiosk.Find("Intro"));
            Assert.Null(Kiosk.Find("Gamme_0"));
            // The intro plays again.
            k.Run("wait 1");
            Assert.InRange(Kiosk.Find<MediaPlayerCtrl>("Intro").GetSeekPosition(), 1, 1999);

            // A key while the menu fades out brings it back.
            k.Run("key Space");
            // Polls up to 50 steps of 0.1 s for the intro to leave before the second key.
            for (int i = 0; i < 50 && Kiosk.Find("Intro") == null; i++) k.Run("wait 0.1");
            k.Run("key Space", "wait 2");
            Assert.Equal(1f, Kiosk.Find<CanvasGroup>("Gamme_0").alpha);
        }
    }
}
