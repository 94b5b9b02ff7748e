// Stand-in for the game's HUD: its parts, the text prompt and the subregion tracker that the
// plug-in hooks. Nothing is drawn; the host reads what the parts hold.
using System.Collections.Generic;

namespace HUD
{
    public class HUD
    {
        public FContainer[] fContainers;
        public RainWorld rainWorld;
        public Player owner;
        public List<HudPart> parts = new List<HudPart>();
        public TextPrompt textPrompt;
        // The sounds played so far, for the host to read.
        public List<SoundID> soundsPlayed = new List<SoundID>();

        public HUD(FContainer[] fContainers, RainWorld rainWorld, Player owner)
        {
            this.fContainers = fContainers;
            this.rainWorld = rainWorld;
            this.owner = owner;
        }

        public void InitSinglePlayerHud(RoomCamera cam)
        {
            On.HUD.HUD.Run(this, cam, (self, camera) =>
            {
                self.textPrompt = new TextPrompt(self);
                self.AddPart(self.textPrompt);
            });
        }

        public void AddPart(HudPart part)
        {
            parts.Add(part);
        }

        public void PlaySound(SoundID soundID)
        {
            soundsPlayed.Add(soundID);
        }

        public void Update()
        {
            foreach (HudPart part in parts)
            {
                part.Update();
            }
        }

        public void Draw(float timeStacker)
        {
            foreach (HudPart part in parts)
            {
                part.Draw(timeStacker);
            }
        }
    }

    public class HudPart
    {
        public HUD hud;

        public HudPart(HUD hud)
        {
            this.hud = hud;
        }

        public virtual void Update()
        {
        }

        public virtual void Draw(float timeStacker)
        {
        }
    }

    public class TextPrompt : HudPart
    {
        public SubregionTracker subregionTracker;
        // The game's own messages, for the host to read.
        public List<string> messages = new List<string>();

        public TextPrompt(HUD hud) : base(hud)
        {
            subregionTracker = new SubregionTracker(this);
        }

        public override void Update()
        {
            subregionTracker.Update();
        }

        public void AddMessage(string text)
        {
            messages.Add(text);
        }
    }

    public class SubregionTracker
    {
        public TextPrompt textPrompt;
        public int counter;
        public bool showCycleNumber = true;
        // 0 is the region's part outside any named subregion.
        public int lastShownRegion;

        public SubregionTracker(TextPrompt textPrompt)
        {
            this.textPrompt = textPrompt;
        }

        // Local 0 holds the player and local 1 the subregion index of the player's room; the
        // plug-in's IL hook reads both.
        public void Update()
        {
            Player player = textPrompt.hud.owner;
            int subregion = player.room.subregionIndex;
            if (subregion != lastShownRegion)
            {
                counter++;
                if (counter > 80)
                {
                    textPrompt.AddMessage(player.room.world.region.name);
                    showCycleNumber = false;
                    lastShownRegion = subregion;
                    counter = 0;
                }
            }
        }
    }
}
