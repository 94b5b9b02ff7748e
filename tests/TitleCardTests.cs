/*
 * Checks the subregion title card that replaces the game's own subregion text. Each test may write
 * subtext files, builds a HUD for a region, slugcat and cycle, moves the player into a subregion
 * and ticks the HUD. It then checks the one UltrakillPopup's lines, label text, alpha, fade and
 * click sounds, and whether the game's prompt stayed silent. Popup, Enter and Card build on each
 * other in that order.
 */
using System.Linq;
using RWCustom;
using UltrakillTitles;
using Xunit;

namespace Tests
{
    public class TitleCardTests
    {
        private static UltrakillPopup Popup(HUD.HUD hud)
        {
            // Single throws unless exactly one popup part exists, so every helper also asserts
            // that one card was added.
            return hud.parts.OfType<UltrakillPopup>().Single();
        }

        // Moves the player into the subregion and ticks the HUD once.
        private static UltrakillPopup Enter(HUD.HUD hud, int subregion)
        {
            // The index is set before Update so that one tick reacts to the change.
            hud.owner.room.subregionIndex = subregion;
            hud.Update();
            return Popup(hud);
        }

        // The card's lines when a player of a new game enters the region's first subregion.
        private static string[] Card(string region, string slugcat = "White", int cycle = 7, bool loaded = false)
        {
            // The names after "" fill the subregion list from index 1, so index 1 is "Outskirts"
            // and index 2 would be the drainage name.
            return Enter(Host.Hud(region, slugcat, cycle, loaded, "", "Outskirts", "Drainage System (Pipes)"), 1).lines;
        }

        [Fact]
        public void EnteringASubregionShowsTheCardInPlaceOfTheGamesText()
        {
            Host.WriteFile("World/SU/ultrakillsubtext.txt", "Drainage System (Pipes) : Flooded Pipes\n");
            HUD.HUD hud = Host.Hud("SU", "White", 7, true, "", "Outskirts", "Drainage System (Pipes)");
            UltrakillPopup popup = Enter(hud, 2);
            // Because the HUD was loaded, the first line carries the cycle; the title is the
            // file's mapping for the index 2 name, upper-cased.
            Assert.Equal(new[] { "OUTSKIRTS /// CYCLE 7", "FLOODED PIPES" }, popup.lines);
            Assert.False(hud.textPrompt.subregionTracker.showCycleNumber);
            // After 500 ticks the game's prompt still holds no message, so the card stands in for
            // it.
            Host.Tick(hud, 500);
            Assert.Empty(hud.textPrompt.messages);

            // The cycle is shown on the first card only; later ones show the ordinal.
            Assert.Equal("OUTSKIRTS /// FIRST", Enter(hud, 1).lines[0]);
        }

        [Fact]
        public void PopupTypesPausesHoldsFadesAndClears()
        {
            HUD.HUD hud = Host.Hud("TY", "White", 7, false, "", "Outskirts");
            UltrakillPopup popup = Enter(hud, 1);
            Assert.Equal(new[] { "OUTSKIRTS /// FIRST", "OUTSKIRTS" }, popup.lines);
            Assert.Equal("O", popup.labels[0].text);
            // The first tick typed "O"; 18 more finish the 19-character first line with one click
            // per character, spaces included, giving 19 sounds.
            Host.Tick(hud, 18);
            Assert.Equal("OUTSKIRTS /// FIRST", popup.labels[0].text);
            Assert.Equal(19, hud.soundsPlayed.Count);
            Assert.All(hud.soundsPlayed, sound => Assert.Same(Ultrachilling.Ultraclick, sound));

            // The second line stays empty through a 29-tick pause and starts typing on the 30th.
            Host.Tick(hud, 29);
            Assert.Equal("", popup.labels[1].text);
            Host.Tick(hud, 1);
            Assert.Equal("O", popup.labels[1].text);
            // Eight more ticks finish the 9-character "OUTSKIRTS", so the count reaches 19 + 9 =
            // 28.
            Host.Tick(hud, 8);
            Assert.Equal("OUTSKIRTS", popup.labels[1].text);
            Assert.Equal(28, hud.soundsPlayed.Count);

            // The card holds for 199 ticks; two more end the display and start the fade at 0.99.
            Host.Tick(hud, 199);
            Assert.True(popup.display);
            Host.Tick(hud, 2);
            Assert.False(popup.display);
            Assert.Equal(0.99f, popup.fadeOut, 5);
            // Drawing at 0.5 gives alpha 0.995, the midpoint of 1 and 0.99.
            hud.Draw(0.5f);
            Assert.Equal(0.995f, popup.labels[0].alpha, 5);
            Assert.Equal(0.995f, popup.labels[1].alpha, 5);

            // Text stays up while fading; three more ticks bring fadeOut to 0, clear both labels
            // and add no clicks.
            Host.Tick(hud, 98);
            Assert.Equal("OUTSKIRTS", popup.labels[1].text);
            Host.Tick(hud, 3);
            Assert.Equal(0f, popup.fadeOut);
            Assert.Equal(new[] { "", "" }, popup.labels.Select(label => label.text));
            Assert.Equal(28, hud.soundsPlayed.Count);
        }

        [Fact]
        public void FileLinesSetBaseNameOrdinalAndTitle()
        {
            // "base" renames the first line's name, and a three-part line sets the ordinal (3
            // gives THIRD) as well as the title.
            Host.WriteFile("World/FB/ultrakillsubtext.txt", "base : Five Hells\nOutskirts : 3 : Gate\n");
            Assert.Equal(new[] { "FIVE HELLS /// THIRD", "GATE" }, Card("FB"));
            // CRLF endings still match, and a line for another subregion is skipped.
            Host.WriteFile("World/FT/ultrakillsubtext.txt", "Elsewhere : Nothing\r\nOutskirts : Gate\n");
            Assert.Equal(new[] { "OUTSKIRTS /// FIRST", "GATE" }, Card("FT"));
        }

        [Fact]
        public void TitleComesFromSlugcatFileThenSharedFileThenAlternateThenSubregionName()
        {
            // A slugcat's own file is read before the shared one.
            Host.WriteFile("World/FS/ultrakillsubtext-Yellow.txt", "Outskirts : Own\n");
            Host.WriteFile("World/FS/ultrakillsubtext.txt", "Outskirts : Shared\n");
            Assert.Equal("OWN", Card("FS", "Yellow")[1]);
            Assert.Equal("SHARED", Card("FS", "White")[1]);

            // With no file, the parenthesised part of the name becomes the title.
            HUD.HUD hud = Host.Hud("NF", "White", 7, false, "", "Outskirts", "Drainage System (Pipes)");
            Assert.Equal("PIPES", Enter(hud, 2).lines[1]);
            hud = Host.Hud("NF", "White", 7, false, "", "Outskirts", "Drainage System");
            // The two nulls pad the list so "Sewers" sits at index 2.
            hud.owner.room.world.region.altSubRegions.AddRange(new[] { null, null, "Sewers" });
            Assert.Equal("SEWERS", Enter(hud, 2).lines[1]);
        }

        [Fact]
        public void FirstLineShowsCyclesLeftForRedOutsideExpeditionAndTheManualOverride()
        {
            // For cycle 5, Red outside Expedition gets 14, while Expedition shows the cycle
            // itself.
            Assert.Equal("OUTSKIRTS /// CYCLE 14", Card("RD", "Red", 5, true)[0]);
            Custom.rainWorld.ExpeditionMode = true;
            try
            {
                Assert.Equal("OUTSKIRTS /// CYCLE 5", Card("RD", "Red", 5, true)[0]);
            }
            finally
            {
                // The flag is global, so it is reset even if the assert fails.
                Custom.rainWorld.ExpeditionMode = false;
            }

            HUD.HUD hud = Host.Hud("SS", "White", 7, false, "", "The Rot", "five pebbles core");
            // Both casings of the name give the same first line.
            Assert.Equal("FIVE PEBBLES /// SECOND", Enter(hud, 2).lines[0]);
            hud = Host.Hud("SS", "White", 7, false, "", "The Rot", "Five Pebbles Core");
            Assert.Equal("FIVE PEBBLES /// SECOND", Enter(hud, 2).lines[0]);
        }

        [Fact]
        public void CardAlreadyUpOrIndexPastTheListShowsNoNewCard()
        {
            HUD.HUD hud = Host.Hud("UP", "White", 7, false, "", "Outskirts", "Drainage System");
            Enter(hud, 1);
            // Subregion 1's card is still up, so the popup keeps it while the tracker records 2.
            UltrakillPopup popup = Enter(hud, 2);
            Assert.Equal("OUTSKIRTS", popup.lines[1]);
            Assert.Equal(2, hud.textPrompt.subregionTracker.lastShownRegion);
            Assert.Empty(hud.textPrompt.messages);

            // Past the list the game's own text shows once the counter passes 80.
            hud = Host.Hud("UP", "White", 7, false, "", "Outskirts");
            // Index 5 lies past the two listed names, so no card is made.
            Enter(hud, 5);
            Host.Tick(hud, 79);
            Assert.Empty(hud.textPrompt.messages);
            Host.Tick(hud, 1);
            Assert.Equal(new[] { "UP" }, hud.textPrompt.messages);
            Assert.Equal(0f, Popup(hud).fadeOut);
        }

        [Fact]
        public void GetOrdinalNamesOrdinalsAndItsOutOfRangeValues()
        {
            // Zero and negatives map to special words; 11 falls past TENTH.
            Assert.Equal("CRESCENDO", Ultrachilling.GetOrdinal(-2));
            Assert.Equal("???", Ultrachilling.GetOrdinal(-1));
            Assert.Equal("CLIMAX", Ultrachilling.GetOrdinal(0));
            Assert.Equal("FIRST", Ultrachilling.GetOrdinal(1));
            Assert.Equal("TENTH", Ultrachilling.GetOrdinal(10));
            Assert.Equal("THERES TOO MANY SUBREGIONS IN THIS REGION", Ultrachilling.GetOrdinal(11));
        }
    }
}
