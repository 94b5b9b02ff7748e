using System.Linq;
using System.Runtime.CompilerServices;
using UltrakillTitles;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        [Fact]
        public void OnEnableSetsLoggerAndSoundAndHooksModsInitAndOnDisableClearsLogger()
        {
            Ultrachilling plugin = Host.Plugin;
            Assert.NotNull(Ultrachilling.logger);
            Assert.Equal("UltrakillClick", Ultrachilling.Ultraclick.value);
            // The game's OnModsInit reached the plug-in only through the hook OnEnable added.
            Assert.True(Ultrachilling.AppliedAlreadyDontDoItAgainPlease);

            var logger = Ultrachilling.logger;
            plugin.OnDisable();
            Assert.Null(Ultrachilling.logger);
            Ultrachilling.logger = logger;
        }

        [Fact]
        public void ModsInitLoadsTheFontThroughTheFixedParserOnlyInsideTheDetour()
        {
            FFont font = Futile.atlasManager.GetFontWithName("vcrosdmono");
            // 46 glyphs in Atlases/vcrosdmono.fnt, and the empty one at ID 0.
            Assert.Equal(47, font._charInfosByID.Count);
            Assert.Equal(24f, font._lineHeight);
            Assert.Equal(16f, font._charInfosByID['A'].x);
            Assert.Equal(16f, font._maxCharWidth);

            // After the using block the stock parser is back, and it finds no Unity resource.
            FutileException error = Assert.Throws<FutileException>(() => Futile.atlasManager.LoadFont("again", "Atlases/vcrosdmono", "Atlases/vcrosdmono", 0f, 0f, new FTextParams(), 1f));
            Assert.Equal("Couldn't find font config file Atlases/vcrosdmono", error.Message);
        }

        [Fact]
        public void EverySinglePlayerHudGetsOnePopupInTheFont()
        {
            HUD.HUD hud = Host.Hud("HI", "White", 1, true, "", "Industrial Complex");
            // OnModsInit ran twice, yet the HUD hook was added once.
            UltrakillPopup popup = Assert.Single(hud.parts.OfType<UltrakillPopup>());
            Assert.Equal(popup.labels, hud.fContainers[1].children);
            Assert.All(popup.labels, label => Assert.Equal("vcrosdmono", label.font.name));
        }

        // An FFont as the detour hands it to the parser: the config path and the atlas element set.
        private static FFont Font(string configPath)
        {
            FFont font = (FFont)RuntimeHelpers.GetUninitializedObject(typeof(FFont));
            font._configPath = configPath;
            font._element = Futile.atlasManager.LoadImage("Atlases/vcrosdmono").elements[0];
            return font;
        }

        [Fact]
        public void ParserReadsCrlfConfigWithRatioFontScaleSpaceAndKerning()
        {
            // The element is 256 wide and scaleW is 128, so every BMFont unit counts twice.
            Host.WriteFile("crlf.fnt", "common lineHeight=10 base=8 scaleW=128 scaleH=36\r\n" +
                "chars count=2\r\n" +
                "char id=32 x=0 y=0 width=4 height=12 xoffset=3 yoffset=3 xadvance=5\r\n" +
                "char id=65 x=16 y=0 width=8 height=12 xoffset=1 yoffset=2 xadvance=9 letter=\"A\"\r\n" +
                "kernings count=1\r\n" +
                "kerning first=65 second=32 amount=-1\r\n");
            FFont font = Font("crlf");
            Ultrachilling.FixedLoadAndParseConfigFile(font, 2f);

            Assert.Equal(2f, font._configRatio);
            Assert.Equal(20f, font._lineHeight);
            Assert.Equal(3, font._charInfos.Length);
            FCharInfo a = font._charInfosByID[65];
            Assert.Equal("A", a.letter);
            Assert.Equal(32f, a.x);
            // UVs come from the unscaled size, with V flipped: (72 - 0 - 24) / 72.
            Assert.Equal(0.125f, a.uvRect.x);
            Assert.Equal(48f / 72f, a.uvRect.y, 5);
            Assert.Equal(0.0625f, a.uvRect.width);
            Assert.Equal(1f, a.uvTopLeft.y, 5);
            // Sizes are scaled by fontScale afterwards.
            Assert.Equal(32f, a.width);
            Assert.Equal(48f, a.height);
            Assert.Equal(4f, a.offsetX);
            Assert.Equal(8f, a.offsetY);
            Assert.Equal(36f, a.xadvance);
            Assert.Equal(32f, font._maxCharWidth);
            // The space only advances.
            Assert.Equal(0f, font._charInfosByID[32].offsetX);
            Assert.Equal(0f, font._charInfosByID[32].offsetY);
            Assert.Equal(20f, font._charInfosByID[32].xadvance);
            Assert.Equal(1, font._kerningCount);
            Assert.Equal(101, font._kerningInfos.Length);
            Assert.Equal(-2f, font._kerningInfos[0].amount);
            Assert.Equal(32, font._kerningInfos[0].second);
        }

        [Fact]
        public void ParserThrowsForMissingOrOneLineConfig()
        {
            Assert.Equal("Couldn't find font config file nowhere", Assert.Throws<FutileException>(() => Ultrachilling.FixedLoadAndParseConfigFile(Font("nowhere"), 1f)).Message);
            Host.WriteFile("oneline.fnt", "common lineHeight=10 base=8 scaleW=128 scaleH=36");
            Assert.Equal("Your font file is messed up", Assert.Throws<FutileException>(() => Ultrachilling.FixedLoadAndParseConfigFile(Font("oneline"), 1f)).Message);
        }
    }
}
