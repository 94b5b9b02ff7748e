/*
 * Hooks Rain World so that, when the stock subregion tracker is about to show a subregion name, a
 * custom popup announces it instead, in a font loaded through a replacement parser. OnEnable only
 * registers the click sound and an OnModsInit hook. That hook runs its setup once per process: it
 * loads the font while a temporary detour swaps in FixedLoadAndParseConfigFile, then adds a HUD
 * hook that attaches an UltrakillPopup and an IL hook on SubregionTracker.Update. The injected
 * delegate looks up an optional per-region text file through GetLineContainingSub and builds two
 * lines with GetOrdinal, ManualTweaking and RemoveParentheses. It hands those lines to the popup,
 * and when it returns true the stock text code is skipped.
 */
using HUD;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System.Text.RegularExpressions;

#pragma warning disable CS0618 // Type or member is obsolete
namespace UltrakillTitles
{
    [BepInPlugin("eldelix.ultrakilltitles", "Ultrakill Region Titles", "1.3")]
    public class Ultrachilling : BaseUnityPlugin
    {
        /// <summary>
        /// Set on the first OnModsInit so the font load and the hooks are applied once, even if
        /// OnModsInit runs again; adding the hooks twice would make each of them fire twice.
        /// </summary>
        public static bool AppliedAlreadyDontDoItAgainPlease;
        public static SoundID Ultraclick;
        internal static new ManualLogSource logger;

        public void OnEnable()
        {
            logger = Logger;
            // The popup plays this on every typed character; true registers it as a new entry of
            // the extensible enum.
            Ultraclick = new SoundID("UltrakillClick", true);
            On.RainWorld.OnModsInit += OnModsInit;
        }

        public void OnDisable()
        {
            // Only the logger reference is dropped here; the On and IL hooks added in OnModsInit
            // stay attached.
            logger = null;
        }

        public static void OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld raingame)
        {
            // The original initialiser runs first, so the game's own setup is finished before the
            // font and hooks are added.
            orig.Invoke(raingame);
            if (!AppliedAlreadyDontDoItAgainPlease)
            {
                AppliedAlreadyDontDoItAgainPlease = true;
                // The detour replaces FFont's parser only inside this using block. The font loaded
                // below is parsed by FixedLoadAndParseConfigFile, and disposing the detour
                // restores the stock parser for every other font.
                using (Detour fontParserDetour = new Detour(typeof(FFont).GetMethod("LoadAndParseConfigFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public), new Action<FFont, float>(FixedLoadAndParseConfigFile).Method))
                {
                    FAtlas atlas = Futile.atlasManager.LoadImage("Atlases/vcrosdmono");
                    // Builds the font from the first element of the image atlas just loaded, with
                    // zero offsets and scale 1, under the name the popup labels use.
                    Futile.atlasManager.LoadFont("vcrosdmono", atlas.elements[0].name, "Atlases/vcrosdmono", 0f, 0f, new FTextParams(), 1f);
                }
                // The tracker delegate finds the popup among hud.parts. Without one it announces
                // nothing, but it still skips the stock text.
                On.HUD.HUD.InitSinglePlayerHud += HUD_InitSinglePlayerHud;
                IL.HUD.SubregionTracker.Update += SubregionTracker_UpdateIL;
            }
        }

        /// <summary>
        /// Injects a call just before the stock check of counter against 80 in
        /// SubregionTracker.Update, and jumps to the point where showCycleNumber is cleared when
        /// that call returns true. Two cursors are used so the jump label can be placed first while
        /// the injection cursor still searches from the top. If the showCycleNumber store is not
        /// found, nothing is injected or logged; if only the counter check is missing, the IL is
        /// logged.
        /// </summary>
        public static void SubregionTracker_UpdateIL(ILContext il)
        {
            ILCursor cursor = new ILCursor(il);
            ILCursor labelCursor = new ILCursor(il);
            ILLabel skipStockText = labelCursor.DefineLabel();
            if (labelCursor.TryGotoNext(
                x => x.MatchLdarg(0),
                x => x.MatchLdcI4(0),
                x => x.MatchStfld("HUD.SubregionTracker", "showCycleNumber")))
            {
                // The label sits on the ldarg.0 that begins the showCycleNumber = false store, so
                // the jump lands on that store and it still runs.
                labelCursor.MarkLabel(skipStockText);
                if (cursor.TryGotoNext(MoveType.AfterLabel,
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld("HUD.SubregionTracker", "counter"),
                    x => x.MatchLdcI4(80),
                    x => x.MatchBle(out _)))
                {
                    // Pushes self, local 1 and local 0 as the delegate's three arguments; the
                    // delegate reads local 1 as an int index into the region's subregion list and
                    // local 0 as the Player, matching its parameter types.
                    cursor.Emit(OpCodes.Ldarg_0);
                    cursor.Emit(OpCodes.Ldloc, 1);
                    cursor.Emit(OpCodes.Ldloc, 0);
                    cursor.EmitDelegate((HUD.SubregionTracker self, int i, Player player) =>
                    {
                        // An index beyond the subregion list returns false, which leaves the stock
                        // code to run unchanged.
                        if (i < player.room.world.region.subRegions.Count)
                        {
                            string subname = player.room.world.region.subRegions[i];

                            // An alternative name replaces the plain one only when that list is
                            // long enough and its entry is not null.
                            if (i < player.room.world.region.altSubRegions.Count && player.room.world.region.altSubRegions[i] != null)
                            {
                                subname = player.room.world.region.altSubRegions[i];
                            }

                            // A message starts only once the previous one has fully faded and
                            // fadeOut is back at 0. While one is showing, a new subregion is not
                            // announced, but the stock text is still skipped.
                            if (self.textPrompt.hud.parts.Find(x => x is UltrakillPopup) is UltrakillPopup popup && popup.fadeOut == 0f)
                            {
                                int ordinal = i;
                                string region = player.room.world.region.name;
                                // Finds the line whose first field equals subname in the region's
                                // text file; baseName comes back as the value of any base line
                                // read before that match.
                                string[] fileLine = GetLineContainingSub(subname, region, player.SlugCatClass, out string baseName);

                                string title = subname;
                                // A matching line is either 'name : ordinal : title' or 'name :
                                // title'. For 'Lower Halls : 2 : Cold Depths' the title becomes
                                // Cold Depths and the ordinal 2. For 'Lower Halls : Cold Depths'
                                // the second field is not a number, so it becomes the title and
                                // the ordinal stays the index. A number with no third field
                                // changes only the ordinal.
                                if (fileLine != null)
                                {
                                    if (fileLine.Length > 1)
                                    {
                                        if (int.TryParse(fileLine[1], out int fileOrdinal))
                                        {
                                            if (fileLine.Length > 2) 
                                                title = fileLine[2];
                                            ordinal = fileOrdinal;
                                        }
                                        else
                                            title = fileLine[1];
                                    }
                                }
                                // Translation happens before parentheses are stripped, so a
                                // translated name with parentheses shows only the text inside
                                // them.
                                title = RemoveParentheses(Custom.rainWorld.inGameTranslator.Translate(title));

                                string regionName = player.room.world.region.subRegions[1];
                                string tweakedName = ManualTweaking(regionName, subname, region);
                                // The cycle replaces the ordinal only when the tracker would show
                                // it, in a story session that was started by loading a save.
                                bool showCycle = self.showCycleNumber && player.room.game.IsStorySession && player.room.game.manager.menuSetup.startGameCondition == ProcessManager.MenuSetup.StoryGameInitCondition.Load;
                                int cycleNumber = player.room.game.GetStorySession.saveState.cycleNumber;
                                // For the Red slugcat outside Expedition mode the number counts
                                // down; if RedsCycles gives 19 for the current extra cycles and
                                // the cycle is 4, the popup shows 15.
                                if (player.room.game.GetStorySession.saveState.saveStateNumber == SlugcatStats.Name.Red && !Custom.rainWorld.ExpeditionMode)
                                {
                                    cycleNumber = RedsIllness.RedsCycles(player.room.game.GetStorySession.saveState.redExtraCycles) - cycleNumber;
                                }
                                // The header prefers the file's base name, then the manual
                                // override, then subregion entry 1, followed by the cycle or the
                                // ordinal word. With no base or override and ordinal 2, it reads
                                // 'Name /// SECOND' before translation. The popup later
                                // upper-cases both lines.
                                string firstLine = Custom.rainWorld.inGameTranslator.Translate(baseName != string.Empty ? baseName : tweakedName != string.Empty ? tweakedName : regionName) + " /// " + (showCycle ? Custom.rainWorld.inGameTranslator.Translate("CYCLE") + " " + cycleNumber.ToString() : Custom.rainWorld.inGameTranslator.Translate(GetOrdinal(ordinal)));
                                popup.InitiateMessage(firstLine, title);
                            }
                            // True makes the emitted brtrue jump past the stock text, whether or
                            // not a message was started.
                            return true;
                        }
                        else
                            return false;
                    });
                    // Consumes the delegate's bool; on false, execution falls through to the
                    // original counter check.
                    cursor.Emit(OpCodes.Brtrue, skipStockText);
                }
                else
                    logger.LogMessage("Oh naur " + il);
            }
        }

        /// <summary>
        /// Keeps the text after the first opening parenthesis, then trims closing parentheses from
        /// both ends. 'Foo (Bar)' becomes 'Bar)' after Substring and Trim, then 'Bar'. Text with no
        /// '(' loses only its surrounding ')' characters.
        /// </summary>
        public static string RemoveParentheses(string s)
        {
            if (s.Contains("("))
            {
                s = s.Substring(s.IndexOf("(") + 1).Trim();
            }
            s = s.Trim(')');
            return s;
        }

        /// <summary>
        /// Maps 1 to 10 to ordinal words. -2 and -1 have their own words, any other value of 10 or
        /// below gives CLIMAX, and anything above 10 gives a fixed overflow message. The caller
        /// passes the result through the translator.
        /// </summary>
        public static string GetOrdinal(int i)
        {
            string returnival = i == -2 ? "CRESCENDO" : i == -1 ? "???" : "CLIMAX";
            switch(i)
            {
                case 1:
                    { returnival = "FIRST"; break; }
                case 2:
                    { returnival = "SECOND"; break; }
                case 3:
                    { returnival = "THIRD"; break; }
                case 4:
                    { returnival = "FOURTH"; break; }
                case 5:
                    { returnival = "FIFTH"; break; }
                case 6:
                    { returnival = "SIXTH"; break; }
                case 7:
                    { returnival = "SEVENTH"; break; }
                case 8:
                    { returnival = "EIGTH"; break; }
                case 9:
                    { returnival = "NINTH"; break; }
                case 10:
                    { returnival = "TENTH"; break; }
            }
            if (i > 10)
                return "THERES TOO MANY SUBREGIONS IN THIS REGION";
            return returnival;
        }

        public static string ManualTweaking(string regionName, string subregion, string region)
        {
            string returnival = string.Empty;
            // This is the only override. It applies when the display name is "the rot" and the
            // subregion name starts with "five pebbles", in any case.
            if (regionName.ToLowerInvariant() == "the rot" && subregion.ToLowerInvariant().StartsWith("five pebbles"))
                returnival = "five pebbles";
            // An empty string tells the caller to fall back to regionName.
            return returnival;
        }



        /// <summary>
        /// Reads World/&lt;region&gt;/ultrakillsubtext-&lt;slugcat&gt;.txt, or the file without the
        /// suffix when that one is missing. Returns the first line whose first ' : '-separated
        /// field equals subregion exactly, split into its fields. Returns null when no file exists
        /// or no line matches; the file is read again on every call.
        /// </summary>
        public static string[] GetLineContainingSub(string subregion, string region, SlugcatStats.Name slugcat, out string baseName)
        {
            baseName = string.Empty;
            string suffix = slugcat != null? "-" + slugcat.value : "";
            string path = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + region + Path.DirectorySeparatorChar + "ultrakillsubtext" + suffix + ".txt");
            if (suffix != "" && !File.Exists(path))
                path = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + region + Path.DirectorySeparatorChar + "ultrakillsubtext.txt");
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                foreach (string line in lines)
                {
                    string[] split = Regex.Split(line, " : ");
                    // A base line sets baseName but is not returned; only base lines before the
                    // match count, and a later one overwrites an earlier one.
                    if (split[0] == "base")
                    {
                        baseName = split[1];
                    }
                    if (split[0] == subregion)
                    {
                        return split;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the stock HUD setup first, then adds one popup to each single-player HUD.
        /// </summary>
        public static void HUD_InitSinglePlayerHud(On.HUD.HUD.orig_InitSinglePlayerHud orig, HUD.HUD self, RoomCamera cam)
        {
            orig.Invoke(self, cam);
            self.AddPart(new UltrakillPopup(self));
        }

        /// <summary>
        /// Replaces FFont's config parser only while the detour in OnModsInit is active. It reads a
        /// text font description from a resolved .fnt file, else from a Resources TextAsset, and
        /// throws if neither exists. It then fills the FFont's char table, id lookup, kerning
        /// table, line height and max char width from the common, chars, char, kernings and kerning
        /// records.
        /// </summary>
        public static void FixedLoadAndParseConfigFile(FFont self, float fontScale)
        {
            string fontText;
            string fontPath = AssetManager.ResolveFilePath(self._configPath + ".fnt");
            if (File.Exists(fontPath))
            {
                fontText = File.ReadAllText(fontPath);
            }
            else
            {
                TextAsset asset = (TextAsset)Resources.Load(self._configPath, typeof(TextAsset));
                if (asset == null)
                {
                    throw new FutileException("Couldn't find font config file " + self._configPath);
                }
                fontText = asset.text;
            }

            string[] separators = new string[] { "\n" };
            string[] fontLines = fontText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // The newline split is tried first; if it yields at most one line, CRLF and then CR
            // are tried, and a file that still has at most one line is rejected.
            if (fontLines.Length <= 1)
            {
                separators[0] = "\r\n";
                fontLines = fontText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            }
            if (fontLines.Length <= 1)
            {
                separators[0] = "\r";
                fontLines = fontText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            }
            if (fontLines.Length <= 1)
            {
                throw new FutileException("Your font file is messed up");
            }

            int charCount = 0;
            int kerningCount = 0;
            // Seeded with an empty entry for id 0 before any char records are read; a char with id
            // 0 would replace it.
            self._charInfosByID = new Dictionary<uint, FCharInfo>(127);
            self._charInfosByID[0u] = new FCharInfo();
            float scaleInverse = Futile.resourceScaleInverse;
            Vector2 textureSize = self._element.atlas.textureSize;
            bool hasKernings = false;

            foreach (string fontLine in fontLines)
            {
                string[] words = fontLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "common")
                {
                    // Fields are read by position, so the common line must have the line height as
                    // its second word and the texture width as its fourth. The ratio maps file
                    // pixels to the atlas element: an element 512 wide with a width of 256 gives
                    // 2, so a line height of 10 becomes 20 before the resource scale.
                    self._configWidth = int.Parse(words[3].Split('=')[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    self._configRatio = self._element.sourcePixelSize.x / self._configWidth;
                    self._lineHeight = int.Parse(words[1].Split('=')[1], NumberStyles.Any, CultureInfo.InvariantCulture) * self._configRatio * scaleInverse;
                }
                else if (words[0] == "chars")
                {
                    int count = int.Parse(words[1].Split('=')[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    // One slot more than the declared count; chars fill it in file order from
                    // index 0.
                    self._charInfos = new FCharInfo[count + 1];
                }
                else if (words[0] == "char")
                {
                    FCharInfo charInfo = new FCharInfo();
                    for (int w = 1; w < words.Length; w++)
                    {
                        string[] pair = words[w].Split('=');
                        string key = pair[0];
                        if (key == "letter")
                        {
                            // The letter value is reduced to its second character, so a quoted
                            // one-character value keeps just that character; shorter values leave
                            // letter unset.
                            if (pair[1].Length >= 3)
                            {
                                charInfo.letter = pair[1].Substring(1, 1);
                            }
                        }
                        else if (key != "\r")
                        {
                            // NumberStyles.Any allows trailing white space, so a \r left on the
                            // last number of a line still parses.
                            int value = int.Parse(pair[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            float floatValue = value;
                            if (key == "id")
                                charInfo.charID = value;
                            else if (key == "x")
                                charInfo.x = floatValue * self._configRatio - self._element.sourceRect.x * Futile.resourceScale;
                            else if (key == "y")
                                charInfo.y = floatValue * self._configRatio - self._element.sourceRect.y * Futile.resourceScale;
                            else if (key == "width")
                                charInfo.width = floatValue * self._configRatio;
                            else if (key == "height")
                                charInfo.height = floatValue * self._configRatio;
                            else if (key == "xoffset")
                                charInfo.offsetX = floatValue * self._configRatio;
                            else if (key == "yoffset")
                                charInfo.offsetY = floatValue * self._configRatio;
                            else if (key == "xadvance")
                                charInfo.xadvance = floatValue * self._configRatio;
                            else if (key == "page")
                                charInfo.page = value;
                        }
                    }

                    // UVs use the unscaled pixel values. U is offset from the element's UV origin;
                    // v is flipped because file y grows downward while v grows upward, then
                    // shifted by the element's distance from the texture top. Sizes get
                    // scaleInverse and fontScale only after this.
                    Rect uvRect = new Rect(self._element.uvRect.x + charInfo.x / textureSize.x, (textureSize.y - charInfo.y - charInfo.height) / textureSize.y - (1f - self._element.uvRect.yMax), charInfo.width / textureSize.x, charInfo.height / textureSize.y);
                    charInfo.uvRect = uvRect;
                    charInfo.uvTopLeft.Set(uvRect.xMin, uvRect.yMax);
                    charInfo.uvTopRight.Set(uvRect.xMax, uvRect.yMax);
                    charInfo.uvBottomRight.Set(uvRect.xMax, uvRect.yMin);
                    charInfo.uvBottomLeft.Set(uvRect.xMin, uvRect.yMin);
                    charInfo.width *= scaleInverse * fontScale;
                    charInfo.height *= scaleInverse * fontScale;
                    charInfo.offsetX *= scaleInverse * fontScale;
                    charInfo.offsetY *= scaleInverse * fontScale;
                    charInfo.xadvance *= scaleInverse * fontScale;
                    // A duplicate id overwrites the lookup entry but still takes a new array slot.
                    self._charInfosByID[(uint)charInfo.charID] = charInfo;
                    self._charInfos[charCount] = charInfo;
                    charCount++;
                }
                else if (words[0] == "kernings")
                {
                    hasKernings = true;
                    int count = int.Parse(words[1].Split('=')[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    self._kerningInfos = new FKerningInfo[count + 100];
                }
                else if (words[0] == "kerning")
                {
                    FKerningInfo kerningInfo = new FKerningInfo();
                    // -1 marks a record with no first field; such a record is not stored, but it
                    // still advances kerningCount.
                    kerningInfo.first = -1;
                    for (int w = 1; w < words.Length; w++)
                    {
                        string[] pair = words[w].Split('=');
                        // Words without '=' are skipped.
                        if (pair.Length >= 2)
                        {
                            string key = pair[0];
                            int value = int.Parse(pair[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            if (key == "first")
                                kerningInfo.first = value;
                            else if (key == "second")
                                kerningInfo.second = value;
                            else if (key == "amount")
                                kerningInfo.amount = value * self._configRatio * scaleInverse;
                        }
                    }
                    if (kerningInfo.first != -1)
                    {
                        self._kerningInfos[kerningCount] = kerningInfo;
                    }
                    kerningCount++;
                }
            }

            self._kerningCount = kerningCount;
            // Without a kernings header no array was created, so an empty one is set.
            if (!hasKernings)
            {
                self._kerningInfos = new FKerningInfo[0];
            }
            // The space character, id 32, gets zero offsets when present.
            if (self._charInfosByID.ContainsKey(32u))
            {
                self._charInfosByID[32u].offsetX = 0f;
                self._charInfosByID[32u].offsetY = 0f;
            }
            for (int c = 0; c < self._charInfos.Length; c++)
            {
                // Null slots, such as the spare one from count + 1, are passed over when finding
                // the widest char.
                if (self._charInfos[c] != null && self._charInfos[c].width > self._maxCharWidth)
                {
                    self._maxCharWidth = self._charInfos[c].width;
                }
            }
        }
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
