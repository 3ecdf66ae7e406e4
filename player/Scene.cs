/*
 * Builds in code the hierarchy that the program's scene would hold, setting on each real component
 * the references and values an editor would set. Everything sits under a Canvas that stays
 * inactive until the constructor's last step, so no component wakes before its fields are in
 * place. Node is the base step for every object, giving it a parent, a local position and a size;
 * Label and ButtonNode add text or a clickable image on top of it. The Build methods assemble the
 * flowers, the prefabs, the slideshow and its media panels from these helpers. Sibling order sets
 * drawing order, so the menu, content, intro and anchors are added in that order. The data folder
 * is set first because AssetLocator resolves every "$data" path against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds in code, from the real classes, the objects that the program's scene holds: the managers,
    /// the five product lines with their flowers, the intro video, the screen anchors and the prefabs
    /// (under an inactive holder, so they get no messages).
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// One frame at 30 frames per second, about 0.0333 s; Commands uses it as the step for
        /// waits, key presses, clicks and drags.
        /// </summary>
        public const float FRAME = 1f / 30f;

        /// <summary>
        /// Canvas is the root of everything built here; Prefabs is its inactive child holding the
        /// templates.
        /// </summary>
        public GameObject Canvas { get; private set; }
        public GameObject Prefabs { get; private set; }

        /// <summary>The data folder: the first one up from here that holds settings.json in data/.</summary>
        public static string DefaultDataFolder()
        {
            // The current directory is searched first, then the application's base directory, each
            // from itself up to the file-system root; run from repo/player/bin with
            // repo/data/settings.json present, this returns repo/data.
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "data", "settings.json")))
                        return Path.Combine(dir.FullName, "data");
            // With no match, data under the current directory is returned as an absolute path,
            // whether or not it exists.
            return Path.GetFullPath("data");
        }

        static GameObject Node(string name, Transform parent, float width = 0, float height = 0, float x = 0, float y = 0)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the local position and size set below relative to the
            // parent.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }

        static Text Label(string name, Transform parent, float y = 0, bool localized = true, float width = 400)
        {
            var text = Node(name, parent, width, 40, 0, y).AddComponent<Text>();
            // Labels are 40 high and 400 wide unless given a width; passing localized false leaves
            // out LocalizedText, as for the fixed tooltip text and the language names.
            if (localized) text.gameObject.AddComponent<LocalizedText>();
            return text;
        }

        static Button ButtonNode(string name, Transform parent, float size, float x = 0, float y = 0)
        {
            // Buttons are square, since size sets both width and height, and the RawImage is their
            // visible, clickable graphic.
            var go = Node(name, parent, size, size, x, y);
            go.AddComponent<RawImage>();
            return go.AddComponent<Button>();
        }

        /// <summary>
        /// Builds the scene pointed at dataFolder and wakes it. generateRnd starts the campaign as a scene
        /// author does by ticking generateRnd: five product lines of two themes, and a blank image.
        /// </summary>
        public Scene(string dataFolder, int port = 12345, bool generateRnd = false)
        {
            // This is set before any component exists, so every "$data" path resolved later points
            // into the chosen folder.
            Application.streamingAssetsPath = Path.GetFullPath(dataFolder);
            Canvas = new GameObject("Canvas");
            // The canvas is switched off before anything is added under it, so components added
            // meanwhile do not wake until the final SetActive, when all their references are set.
            Canvas.SetActive(false);
            var root = Canvas.transform;
            Prefabs = Node("Prefabs", root);
            // Prefabs stays switched off even after the canvas is switched on, so its templates
            // stay inactive in the hierarchy.
            Prefabs.SetActive(false);

            var main = Node("Main", root).AddComponent<Main>();
            main.settingsFile = "$data/settings.json";
            main.flowersFile = "$data/flowers.json";
            main.gameObject.AddComponent<DebuggingTools>();
            main.gameObject.AddComponent<UDP_Sensors>();
            var listener = main.gameObject.AddComponent<UdpListener>();
            // The sensor listener takes the UDP port from the command line, 12345 by default.
            listener.port = port;
            main.gameObject.AddComponent<DualFullScreen>().screenSizefile = "$data/screen.json";

            var desc = Node("ContentDesc", root).AddComponent<ContentDesc>();
            desc.test.loadJson = true;
            desc.test.descFile = "campaign.json";
            if (generateRnd)
            {
                // Each of the five product lines gets two themes with empty content lists, and the
                // 800x800 texture serves as the blank image.
                desc.test.generateRnd = true;
                desc.test.tmpImage = new Texture2D(800, 800) { name = "tmpImage" };
                desc.desc.productLineList = Enumerable.Range(0, 5).Select(i => new ProductLine
                {
                    themeList = new List<Theme> { new Theme { contentList = new List<Content>() }, new Theme { contentList = new List<Content>() } }
                }).ToList();
            }

            var render = Node("RenderManager", root).AddComponent<RenderManager>();
            // The renderer's materials are created empty, told apart only by name.
            render.starMaterial = new Material { name = "Star" };
            render.flowerStarMaterial = new Material { name = "FlowerStar" };

            var displays = Node("GammeDisplayManager", root).AddComponent<GammeDisplayManager>();
            Node("LayoutGridManager", root).AddComponent<LayoutGridManager>();
            var lines = Node("LineManager", root).AddComponent<LineManager>();
            Node("LocalizationManager", root).AddComponent<LocalizationManager>();

            var menu = Node("Menu", root).transform;
            string[] flowerIds = { "Flower1", "Flower2", "Flower3", "Flower4", "Flower5" };
            // gammes is filled by index, which keeps gammes[i].gammeIndex == i as
            // GammeDisplayManager expects.
            displays.gammes = new GammeController[5];
            for (int i = 0; i < 5; i++)
            {
                var gamme = Node("Gamme_" + i, menu);
                gamme.AddComponent<CanvasGroup>();
                gamme.AddComponent<RawImage>().color = new Color(1, 1, 1, 0);
                // Clickable once the product line has faded in (GammeController.OnEnable).
                gamme.AddComponent<Button>().enabled = false;
                var controller = gamme.AddComponent<GammeController>();
                controller.gammeIndex = i;
                controller.anchorIndex = i < 3 ? 0 : 1;
                displays.gammes[i] = controller;
                // Each flower is built right after its product line as a sibling under Menu, so
                // the flower draws above its own line.
                BuildFlower(flowerIds[i], menu);
            }

            // Content comes after Menu, so what it holds draws above the menu; Intro and then
            // Anchors are added after it for the same reason.
            render.contentRoot = Node("Content", root).transform;

            // The intro spans both screens at TOTAL_WIDTH, and the same image is handed to Main as
            // dummyVideo.
            var intro = Node("Intro", root, RenderManager.TOTAL_WIDTH, RenderManager.SCREEN_HEIGHT).AddComponent<RawImage>();
            var video = intro.gameObject.AddComponent<VideoIntroController>();
            video.videoPath = "$data/video/intro.mp4";
            video.img = intro;
            main.dummyVideo = intro;

            // Drawn last: an enabled anchor takes every click on its screen.
            var anchors = Node("Anchors", root).transform;
            render.anchors = new UITouchable[2];
            render.filterTemplates = new Graphic[2];
            for (int i = 0; i < 2; i++)
            {
                // Screen i is centred at (2i - 1) times half a screen width: with a width of 1920,
                // anchor 0 sits at -960 and anchor 1 at 960, so the two meet at x = 0.
                float centre = (i * 2 - 1) * RenderManager.SCREEN_WIDTH / 2f;
                render.anchors[i] = Node("Anchor_" + i, anchors, RenderManager.SCREEN_WIDTH, RenderManager.SCREEN_HEIGHT, centre).AddComponent<UITouchable>();
                // Pivot at the shared edge, so at a display's local zero each covers its own screen.
                var filter = Node("Filter_" + i, root, RenderManager.SCREEN_WIDTH, RenderManager.SCREEN_HEIGHT).AddComponent<Image>();
                // Filter 0 gets pivot (1, 0.5) and filter 1 gets (0, 0.5); the filters sit under
                // the canvas root, not under Anchors, and go to the renderer as templates.
                filter.rectTransform.pivot = new Vector2(1 - i, 0.5f);
                filter.color = Color.black;
                // Taps reach it whatever the groups of the slideshow or panel it sits beside.
                filter.gameObject.AddComponent<CanvasGroup>().ignoreParentGroups = true;
                render.filterTemplates[i] = filter;
            }

            // Templates are built last, once the managers that receive them exist.
            BuildPrefabs(displays, lines);

            // Switching the canvas on wakes every component built above, now with its fields set.
            Canvas.SetActive(true);
        }

        void BuildFlower(string id, Transform parent)
        {
            // A flower is an image plus an overlay for transitions, its timings and two named
            // materials, and a Magnifier placed inside it.
            var go = Node(id, parent);
            var flower = go.AddComponent<FlowerInteraction>();
            flower.flower = Node("FlowerImage", go.transform).AddComponent<RawImage>();
            flower.transition = Node("Transition", go.transform).AddComponent<RawImage>();
            // The transition overlay takes no raycasts, so taps pass through it to the flower
            // image under it.
            flower.transition.raycastTarget = false;
            flower.inTime = 0.3f;
            flower.translationTimeAndDelay = new Vector3(0.1f, 0.3f, 0);
            flower.baseMaterial = new Material { name = "FlowerBase" };
            flower.noiseMaterial = new Material { name = "FlowerNoise" };
            flower.vTransition.loop = false;

            // The magnifier's circle is 100 across with a 110 border; its title sits 60 above
            // centre and its unlocalized tooltip 60 below.
            var m = Node("Magnifier", go.transform, 100, 100);
            m.AddComponent<CanvasGroup>();
            var magnifier = m.AddComponent<Magnifier>();
            magnifier.title = Label("MagnifierTitle", m.transform, 60);
            magnifier.tooltip = Label("Tooltip", m.transform, -60, false);
            magnifier.tooltip.text = "Touch to explore";
            magnifier.icon = Node("Icon", m.transform, 40, 40).AddComponent<RawImage>();
            magnifier.circle = Node("Circle", m.transform, 100, 100).AddComponent<RawImage>();
            magnifier.border = Node("Border", m.transform, 110, 110).AddComponent<RawImage>();
            // The magnifier zooms the same RawImage that the flower shows.
            magnifier.imageToZoom = flower.flower;
            magnifier.inTime = magnifier.outTime = magnifier.tooltipInTime = 0.3f;
            flower.magnifier = magnifier;
        }

        void BuildPrefabs(GammeDisplayManager displays, LineManager lines)
        {
            var p = Prefabs.transform;

            // Theme and content items share the image-with-title layout built by BuildItem.
            displays.themeTemplate = BuildItem<ThemeController>("Theme", p);
            displays.contentTemplate = BuildItem<ContentController>("Content", p);

            var title = Node("Title", p, 600, 120);
            title.AddComponent<CanvasGroup>();
            var titleController = title.AddComponent<TitleController>();
            titleController.title = Label("TitleText", title.transform, 20);
            titleController.subTitle = Label("SubTitle", title.transform, -20);
            titleController.subTitle2 = Label("SubTitle2", title.transform, -50);
            displays.titleTemplate = titleController;

            var subButton = ButtonNode("UniverseButton", p, 120);
            Label("UniverseTitle", subButton.transform, 0, true, 120);
            var change = ButtonNode("ChangeUniverse", p, 80);
            var changeController = change.gameObject.AddComponent<ChangeUniverseController>();
            changeController.subButtonTemplate = subButton;
            changeController.items = Enumerable.Range(0, 5)
                .Select(i => new ChangeUniverseController.Item { gammeIndex = i, angle = 90 + 22.5f * i, lineLength = 250 }).ToArray();
            // The click is wired to ToggleState by name as a persistent call.
            change.onClick.AddPersistentCall(changeController, "ToggleState");
            displays.changeButton = changeController;

            var options = Node("Options", p);
            var optionsController = options.AddComponent<OptionsController>();
            // The language row sits 230 below the options' centre, with 20 between its buttons.
            var languages = Node("Languages", options.transform, 200, 40, 0, -230);
            languages.AddComponent<HorizontalLayoutGroup>().spacing = 20;
            var languageButton = ButtonNode("LanguageButton", languages.transform, 80);
            Label("LanguageName", languageButton.transform, 0, false, 80);
            languageButton.gameObject.AddComponent<LanguageSelectorController>().ctrl = optionsController;
            optionsController.languages = languages;
            optionsController.languageButtonTemplate = languageButton;
            displays.optionsTemplate = optionsController;

            displays.backButton = ButtonNode("BackButton", p, 80);
            displays.slideShowTemplate = BuildSlideShow(p);

            lines.lineTemplates = new LineConnector[3];
            for (int i = 0; i < 3; i++)
            {
                var line = Node("Line_" + i, p).AddComponent<LineConnector>();
                line.mat = new Material { name = "Line" };
                // Template 0 draws without branches and templates 1 and 2 with them; their depth
                // offsets are -1, -2 and -3.
                line.includeBranches = i != 0;
                line.depthOffset = -1 - i;
                lines.lineTemplates[i] = line;
            }
        }

        static T BuildItem<T>(string name, Transform parent) where T : ImageItemController
        {
            // Each item is a 200x200 group with an image, a title 120 below its centre and a
            // button; T must be an ImageItemController so that rawImage and title can be set.
            var go = Node(name, parent, 200, 200);
            go.AddComponent<CanvasGroup>();
            var item = go.AddComponent<T>();
            item.rawImage = go.AddComponent<RawImage>();
            item.title = Label(name + "Title", go.transform, -120);
            go.AddComponent<Button>();
            return item;
        }

        static SlideShowController BuildSlideShow(Transform p)
        {
            // The slideshow root is 1000 by 100; its title sits 240 above centre and the slide
            // title 200 below.
            var root = Node("SlideShow", p, 1000, 100);
            root.AddComponent<CanvasGroup>();
            var show = root.AddComponent<SlideShowController>();
            show.fadeInOnEnable = 1f;
            show.title = Label("SlideShowTitle", root.transform, 240, true);
            show.slideTitle = Label("SlideTitle", root.transform, -200, true);
            // Previous and next sit 520 either side of centre, and exit sits at (520, 230), above
            // next.
            show.previous = ButtonNode("Previous", root.transform, 60, -520);
            show.next = ButtonNode("Next", root.transform, 60, 520);
            show.exit = ButtonNode("Exit", root.transform, 60, 520, 230);
            // Previous and next both call SetNextSlide, passing -1 and 1 as the step.
            show.previous.onClick.AddPersistentCall(show, "SetNextSlide", -1);
            show.next.onClick.AddPersistentCall(show, "SetNextSlide", 1);
            show.exit.onClick.AddPersistentCall(show, "OnClickExit");

            var scroll = Node("ScrollView", root.transform, 900, 300, 0, 30);
            // A fully transparent RawImage still takes raycasts, so drags over the empty view
            // reach the ScrollRect; RectMask2D clips the slides to the 900 by 300 view.
            scroll.AddComponent<RawImage>().color = new Color(0, 0, 0, 0);
            scroll.AddComponent<RectMask2D>();
            var scrollRect = scroll.AddComponent<ScrollRect>();
            scroll.AddComponent<ScrollViewSnap>();
            // The content's pivot is on its left edge and it sits at x -450, the left edge of a
            // 900-wide view, so slides line up from the left; the thumbnail row is placed the same
            // way.
            var slides = Node("Slides", scroll.transform, 0, 300, -450);
            ((RectTransform)slides.transform).pivot = new Vector2(0, 0.5f);
            slides.AddComponent<HorizontalLayoutGroup>();
            scrollRect.content = (RectTransform)slides.transform;
            show.scrollView = (RectTransform)scroll.transform;
            var slide = Node("Slide", slides.transform, 900, 300).AddComponent<SlideController>();
            slide.img = Node("SlideImage", slide.transform, 900, 300).AddComponent<RawImage>();
            show.slideTemplate = slide;

            var thumbsView = Node("ThumbsView", root.transform, 900, 80, 0, -150);
            thumbsView.AddComponent<RectMask2D>();
            show.scrollViewThumbs = thumbsView.AddComponent<ScrollRect>();
            show.scrollViewThumbs.enabled = false;
            var thumbs = Node("Thumbs", thumbsView.transform, 0, 80, -450);
            ((RectTransform)thumbs.transform).pivot = new Vector2(0, 0.5f);
            thumbs.AddComponent<HorizontalLayoutGroup>().spacing = 10;
            show.scrollViewThumbs.content = (RectTransform)thumbs.transform;
            // The thumbnail template is 120 by 80 with matching preferred sizes, so the layout
            // group keeps it at that size, 10 apart, with a 4x4 blank texture until another is
            // set.
            var thumb = Node("Thumb", thumbs.transform, 120, 80).AddComponent<ThumbnailController>();
            thumb.img = thumb.gameObject.AddComponent<RawImage>();
            thumb.img.texture = new Texture2D(4, 4) { name = "blank" };
            var layout = thumb.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = 120;
            layout.preferredHeight = 80;
            thumb.unselectedColor = Color.grey;
            show.thumbTemplate = thumb;

            show.galleryLine = Node("GalleryLine", root.transform, 900, 2, 0, -110).AddComponent<Image>();
            // The gallery line and glow take no raycasts, so they never block taps on the slides
            // or buttons under them.
            show.galleryLine.raycastTarget = false;
            show.glow = Node("Glow", root.transform, 1000, 400).AddComponent<Image>();
            show.glow.raycastTarget = false;

            show.videoCtrl = Node("VideoCtrl", root.transform).AddComponent<SlideShowVideoItemController>();
            // The video and 360 panels are built under the prefab holder rather than inside the
            // slideshow, and are reached only through the slideshow's two controllers.
            show.videoCtrl.videoTemplate = BuildVideoPanel(p);
            show.media360ctrl = Node("Media360Ctrl", root.transform).AddComponent<SlideShow360ItemController>();
            show.media360ctrl.media360Template = Build360Panel(p);
            return show;
        }

        static T BuildPanel<T>(string name, Transform p) where T : MediaController
        {
            // Every media panel is 960 by 540, with its own group, an image and an exit button at
            // (300, 140).
            var go = Node(name, p, 960, 540);
            // The panel stays usable while the slideshow under it is faded and not interactable.
            go.AddComponent<CanvasGroup>().ignoreParentGroups = true;
            var panel = go.AddComponent<T>();
            panel.img = go.AddComponent<RawImage>();
            // Inside the top right corner of a 711x400 panel, enlarged by 540/400 from y=30.
            panel.exitButton = ButtonNode(name + "Exit", go.transform, 60, 300, 140);
            return panel;
        }

        static Image Progress(Transform panel)
        {
            // The bar is 700 by 10 and sits 170 below the panel's centre; the Progress image
            // returned fills the same rect and takes no raycasts.
            var bar = Node("ProgressBar", panel, 700, 10, 0, -170);
            var progress = Node("Progress", bar.transform, 700, 10).AddComponent<Image>();
            progress.raycastTarget = false;
            return progress;
        }

        static VideoPanelController BuildVideoPanel(Transform p)
        {
            var panel = BuildPanel<VideoPanelController>("VideoPanel", p);
            panel.progress = Progress(panel.transform);
            // Subtitles sit 200 below centre, unlocalized and not raycast targets, so they never
            // take the panel's touches.
            panel.srtText = Label("Subtitles", panel.transform, -200, false);
            panel.srtText.raycastTarget = false;
            return panel;
        }

        static Media360Controller Build360Panel(Transform p)
        {
            var panel = BuildPanel<Media360Controller>("Panel360", p);
            panel.progress = Progress(panel.transform);
            // The rig is built beside the panel under the prefab holder, not inside it, and is
            // handed over as root360template with its camera and sphere.
            var rig = Node("Rig360", p);
            Node("Camera360", rig.transform).AddComponent<Camera>().gameObject.AddComponent<LookAround>();
            var sphere = Node("Sphere", rig.transform);
            sphere.AddComponent<MeshFilter>().sharedMesh = SphereMesh(8, 16);
            sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Sphere360" };
            sphere.AddComponent<SphereMirror>();
            panel.root360template = rig.transform;
            return panel;
        }

        /// <summary>A UV sphere of unit radius, as the 360 rig's inside-out screen.</summary>
        static Mesh SphereMesh(int rings, int segments)
        {
            // Builds (rings + 1) by (segments + 1) vertices, so the seam and the poles get their
            // own uv; for 8 rings and 16 segments that is 153 vertices and 8 × 16 × 2 = 256
            // triangles.
            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            for (int r = 0; r <= rings; r++)
                for (int s = 0; s <= segments; s++)
                {
                    float v = (float)r / rings, u = (float)s / segments;
                    // theta runs from 0 at the top pole to pi at the bottom, and phi goes once
                    // around; the last column repeats the first position with u = 1, so the
                    // texture wraps without a jump at the seam.
                    float theta = v * Mathf.PI, phi = u * 2 * Mathf.PI;
                    vertices.Add(new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
                    // v is flipped, so the top ring samples the top of the texture.
                    uv.Add(new Vector2(u, 1 - v));
                    if (r < rings && s < segments)
                    {
                        // i is the quad's top-left vertex, and i + segments + 1 is the vertex
                        // below it on the next ring; each quad is split into two triangles.
                        int i = r * (segments + 1) + s;
                        triangles.AddRange(new[] { i, i + segments + 1, i + 1, i + 1, i + segments + 1, i + segments + 2 });
                    }
                }
            return new Mesh { name = "Sphere", vertices = vertices.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
        }
    }
}
