/*
 * Serif variant of the slit motion. It keeps the same base setup and load sequence, but uses
 * A_OTF_A1_MINCHO_STD_BOLD for Japanese text and PIETRO_TEXT_REGULAR for letters, numbers and the
 * "*" entry.
 */
using System.Collections.Generic;
using MathExt;
using MotionSettings = LyricSpeaker.Motions.MotionSettings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RSG;
using Spark;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;



namespace LyricSpeaker.Motions.Slit
{
    public class SlitMincho : SlitBase
    {
        public override void Init(LyricData data)
        {
            base.Init(data);
            // Called after base.Init, which stores the lyric data this method reads.
            loadFont();
        }

         /// <summary>
         /// Replaces the base loader rather than extending it, so the base font table is never
         /// loaded for this variant; letters and numbers share scale 1.15 and baseline -0.02.
         /// </summary>
         public override void loadFont()
        {
            Dictionary<string, CompositeFontOption[]> fontOptions =
            new Dictionary<string, CompositeFontOption[]>();

            fontOptions.Add("ja", new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    CharType = CharType.Default,
                    FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD,
                },
                new CompositeFontOption()
                {
                    CharType = CharType.Alphabet,
                    FontName = FontNames.PIETRO_TEXT_REGULAR,
                    BaseScale = 1.15f,
                    BaseLine = -0.02f
                },
                new CompositeFontOption()
                {
                    CharType = CharType.Number,
                    FontName = FontNames.PIETRO_TEXT_REGULAR,
                    BaseScale = 1.15f,
                    BaseLine = -0.02f
                }
            });

            fontOptions.Add("*", new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    FontName = FontNames.PIETRO_TEXT_REGULAR
                }
            });

            SDFFontLoader.Load(fontOptions, _data.AllText).Then(
                (atlas) =>
            {
                _atlas = atlas;
                _InitWipe();
                _InitWaitMotion(0);
                _InitWaitMotion(1);
                _isWait = true;
                _StartWait(0);
                _StartWait(1);

            }
            );
        }
    }
}
