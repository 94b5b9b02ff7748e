/*
 * Shows a two-line, typewriter-style HUD message near the top of the screen. InitiateMessage
 * stores the upper-cased lines, and Update reveals them one character per tick with a click, holds
 * the finished text, then fades both labels out. fadeOut returns to 0 only when a message has
 * fully faded, and Ultrachilling checks this before starting the next one.
 */
using HUD;
using RWCustom;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UltrakillTitles
{
    public class UltrakillPopup : HudPart
    {
        public FLabel[] labels;

        public string[] lines;

        public bool display;

        public bool displayLine;

        public float fadeOut;

        public float lastFadeOut;

        public int pause;

        public bool done;

        public UltrakillPopup(global::HUD.HUD hud) : base(hud)
        {
            // The first label is the small header at 90% of screen height; the second is the
            // larger title 27 units below it. Both are centred and added to HUD container 1.
            labels = new FLabel[2];
            lines = new string[2];
            for (int i = 0; i < 2; i++)
            {
                labels[i] = new FLabel("vcrosdmono", "")
                {
                    anchorX = 0.5f
                };
                labels[i].x = hud.rainWorld.screenSize.x / 2f;
                labels[i].y = hud.rainWorld.screenSize.y * 0.9f + (i == 1 ? -27 : 0);
                labels[i].scale = i == 0 ? 0.65f : 1.2f;
                labels[i].color = Color.white;
                hud.fContainers[1].AddChild(labels[i]);
            }
        }

        public override void Draw(float timeStacker)
        {
            base.Draw(timeStacker);
            // Interpolates between the last two fade values so alpha changes smoothly between
            // ticks.
            float alpha = Mathf.Lerp(lastFadeOut, fadeOut, timeStacker);
            labels[0].alpha = alpha;
            labels[1].alpha = alpha;
        }

        public override void Update()
        {
            base.Update();
            if (display)
            {
                // The pause is decremented before the check, so a pause of 30 lets the next
                // character appear on the 30th tick after it was set.
                if (pause > 0)
                {
                    pause--;
                }
                if (pause == 0)
                {
                    if (done)
                    {
                        display = false;
                    }
                    else if (!displayLine)
                    {
                        // Each tick shows a prefix one character longer than the text already
                        // shown.
                        labels[0].text = lines[0].Substring(0, labels[0].text.Length + 1);
                        hud.PlaySound(Ultrachilling.Ultraclick);
                        if (labels[0].text == lines[0])
                        {
                            displayLine = true;
                            pause = 30;
                        }
                    }
                    else
                    {
                        labels[1].text = lines[1].Substring(0, labels[1].text.Length + 1);
                        hud.PlaySound(Ultrachilling.Ultraclick);
                        if (labels[1].text == lines[1])
                        {
                            // Holds the finished text for 200 ticks before display turns off and
                            // fading begins.
                            pause = 200;
                            done = true;
                        }
                    }
                }
            }
            else
            {
                lastFadeOut = fadeOut;
                // Drops 0.01 per tick, so a fade from 1 takes 100 ticks.
                fadeOut = Mathf.Max(0f, fadeOut - 0.01f);
                // Clears the text one tick after fadeOut reaches 0, because lastFadeOut holds the
                // previous value.
                if (lastFadeOut == 0f)
                {
                    lines[0] = string.Empty;
                    lines[1] = string.Empty;
                    labels[0].text = string.Empty;
                    labels[1].text = string.Empty;
                }
            }
        }

        public void InitiateMessage(string line1, string line2)
        {
            lines[0] = line1.ToUpperInvariant();
            lines[1] = line2.ToUpperInvariant();
            labels[0].text = string.Empty;
            labels[1].text = string.Empty;
            display = true;
            displayLine = false;
            done = false;
            // fadeOut stays at 1 until display ends, which keeps new messages out in the meantime.
            fadeOut = 1f;
            lastFadeOut = 1f;
        }
    }
}
