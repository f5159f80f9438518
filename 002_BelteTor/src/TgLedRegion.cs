/*
 * Describes one LED lighting region (which LED, current effect, speed, brightness, type, the
 * effects and colours it supports, and its matrix size) and turns a raw effect byte into an image
 * name or a language key. Three static tables map effect bytes to image names for different effect
 * numberings, and each lookup uses the dictionary indexer directly, so a byte that is not a key
 * throws KeyNotFoundException. The language mapping casts the byte to LedEffectIndex and switches
 * on it; any value without a case comes back as SupportKeyNull. TgLedRegionOld overrides only the
 * image lookup and the instance language mapping, so the HY lookups and the static
 * EffectLanguageId keep the base behaviour. The colour frame exists only after InitLedDynamicParam
 * has run, and that call must come after MatrixX and MatrixY are set.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// 灯区域以及亮度
    /// </summary>
    #region 灯区域
    public class TgLedRegion
    {
        /// <summary>
        /// 灯区域类型枚举
        /// </summary>
        public enum TgLedType
        {
            /// <summary>
            /// 默认值。也是odm v1版本的键盘值
            /// </summary>
            Default = 0,
            /// <summary>
            /// 网口结构
            /// </summary>
            Single = 1,
            /// <summary>
            /// 网口结构带pwm调节
            /// </summary>
            SinglePwm = 2,
            /// <summary>
            /// 单灯结构
            /// </summary>
            Rgb = 3,
            /// <summary>
            /// 单灯结构带pwm调节
            /// </summary>
            RgbPwm = 4

        }

        #region 灯效
        /// <summary>
        ///灯效枚举
        /// </summary> 
        protected static readonly Dictionary<byte, string> LED_EFFECT_IMAGES = new Dictionary<byte, string>
        {
            {  0,	"Off"},
            {  1,	"Static"},
            {  2,	"Breathing"},
            {  3,	"Neon"},
            {  4,	"Reactive"},
            {  5,	"Wave"},
            {  6,	"Raindrop"},
            {  7,	"Gather"},
            {  8,	"Ripple"},
            {  9,	"RunningLight"},
            { 10,	"Diffusion"},
            { 11,	"Starlit"},
            { 12,	"Heatup"},
            { 13,	"Custom"},
            { 14,	"Custom"},
            { 15,	"Custom"},
            { 16,	"Custom"},
            { 17,	"Custom"},
            { 18,	"StreamingFrame"},
            { 19,	"Lap"},
            { 20,	"RainbowW"},
            { 21,	"LightWave"},
            { 22,	"SteadyStream"},
            { 23,	"StartUp"},
            { 24,  "AreaReactive"},
            { 25,  "LineReactive"},
            { 26,  "Waterfall"},
            { 27,  "Scanning"},
            { 28,  "Heartbeat"},
            { 29,  "Fluxay"},
            { 30,  "HeartBreath"},
            { 31,  "MoonBreath"},
            { 32,  "StarBreath"},
            { 128, "Audiovisualizer"  },	
            { 129, "Environment"  },	
            { 130, "Waterfall"  },	
            { 131, "RainScene"  },	
            { 132, "canning"  },	
            { 133, "Fireworks"  },	
            { 134, "Collision"  },	
            { 135, "SingleLightUp"  },	
            { 136, "LineReactive"  },	
            { 137, "Snake"  },	
            { 138, "Cartoon"  },	
            { 139, "FlowersBloom"  },	
            { 140, "Vortex"  },	
            { 141, "WindowShades"  },	
            { 142, "Fluctuate"  },	
            { 143, "Rainbow"  },	
            { 144, "AreaReactive"  },
            { 145, "Heartbeat"},
            { 146, "Fluxay"},
            { 147, "SingleOff" },
            { 255, "Other" }
        };

        /// <summary>
        ///灯效枚举 HY 专用
        /// </summary>
        protected static readonly Dictionary<byte, string> HY_LED_EFFECT_IMAGES = new Dictionary<byte, string>
        {
            {  0,	"LED_OFF"},
            {  1,	"LED_Static"},
            {  2,	"LED_Breathing"},
            {  7,	"LED_Raindrop"},
            {  8,	"LED_Other"},
            {  9,	"LED_Wave"},
            { 10,	"LED_Waterfall"},
            { 11,	"LED_SingleLightUp"},
            { 12,	"LED_Static"},
            { 13,	"LED_Other"},
            { 14,	"LED_Collision"},
            { 15,	"LED_Ripple"},
            { 16,	"LED_Other"},
            { 17,	"LED_LightWave"},
            { 18,	"LED_Other"},
            { 19,	"LED_Other"},
            { 20,	"LED_WindowShades"},
            { 21,	"LED_RainScene"},
            { 22,	"LED_Neon"},
            { 23,	"LED_Vortex"},
            { 24,	"LED_Other"},
            { 25,	"LED_Starlit"},
            { 26,	"LED_Other"},
            { 27,	"LED_Other"},
            { 28,	"LED_RunningLight"},
            { 29,	"LED_Other"},
            { 30,	"LED_Other"},
            { 31,	"LED_Diffusion"},
            { 32,	"LED_Fluctuate"},
            { 33,	"LED_Other"},
            { 34,	"LED_Other"},
            { 35,	"LED_Rainbow"},
            { 36,	"LED_Other"},
            { 37,	"LED_Other"},
            { 38,	"LED_Other"},
            { 39,	"LED_FlowersBloom"},
            { 40,	"LED_Other"},
            { 41,	"LED_Breathing"},
            { 42,	"LED_Other"},
            { 43,	"LED_Other"},
            { 44,	"LED_Other"},
            { 45,	"LED_SteadyStream"},
            { 46,	"LED_Other"},
            { 47,	"LED_Other"},
            { 48,	"LED_Other"},
            { 49,	"LED_Other"},
            { 50,	"LED_Scanning"},
            { 51,	"LED_Other"},
            { 52,	"LED_Other"}
        };

        /// <summary>
        ///灯效枚举 HY-OHID 专用
        /// </summary>
        protected static readonly Dictionary<byte, string> HY_OHID_LED_EFFECT_IMAGES = new Dictionary<byte, string>
        {
            { 160,	"LED_OFF"},
            {   9,	"LED_Static"},
            {  11,	"LED_Breathing"},
            {  14,	"LED_Raindrop"},
            {  13,	"LED_Wave"},
            {  10,	"LED_Other"},
            {   8,	"LED_SingleLightUp"},
            {  12,	"LED_Ripple"},
            {  15,	"LED_RunningLight"},
            {  16,	"LED_LightWave"},
            {  17,	"LED_Diffusion"},
            {  18,	"LED_Other"},
            {  19,	"LED_Other"},
            {  20,	"LED_Scanning"},
            {  21,	"LED_Other"},
            {  22,	"LED_Collision"},
            {  23,	"LED_Other"},
            {  24,	"LED_Other"},
            {  25,	"LED_Other"},
            {  26,	"LED_WindowShades"},
            {  27,	"LED_Neon"},
            {  28,	"LED_Other"},
            {  29,	"LED_Starlit"},
            {  30,	"LED_Other"},
            {  31,	"LED_Other"},
            {  32,	"LED_Other"},
            {  33,	"LED_Other"},
            {  34,	"LED_Diffusion"},
            {  35,	"LED_Fluctuate"},
            {  36,	"LED_Other"},
            {  37,	"LED_Other"},
            {  38,	"LED_Rainbow"},
            {  39,	"LED_Other"},
            {  40,	"LED_Other"},
            {  41,	"LED_Other"},
            {  42,	"LED_FlowersBloom"},
            {  43,	"LED_Other"},
            {  44,	"LED_Breathing"},
            {  45,	"LED_Other"},
            {  46,	"LED_SteadyStream"},
            {  47,	"LED_Other"},
            {  48,	"LED_Other"},
            {  49,	"LED_Other"},
            {  50,	"LED_Other"},
            {  51,	"LED_Other"},
            { 161,	"LED_Other"}
        };
        /// <summary>
        /// 获取灯效Tooltip字符串
        /// </summary>
        /// <param name="effect">led灯的灯效值</param>
        /// <returns>Tooltip字符串</returns>
        public virtual string GetEffcetImage(byte effect)
        {
            // The indexer throws KeyNotFoundException for any byte missing from LED_EFFECT_IMAGES:
            // 33 through 127 and 148 through 254 have no entry. Several keys share a name, for
            // example 13 to 17 all give "Custom", and 26 and 130 both give "Waterfall", so the
            // image name cannot be turned back into a unique byte.
            return LED_EFFECT_IMAGES[effect];
        }

        /// <summary>
        /// 获取灯效Tooltip字符串 HY 专用
        /// </summary>
        /// <param name="effect">led灯的灯效值</param>
        /// <returns>Tooltip字符串</returns>
        public virtual string GetHyEffcetImage(byte effect)
        {
            // The HY table has keys 0 to 2 and 7 to 52 only, so bytes 3 to 6 or above 52 throw
            // KeyNotFoundException. Many keys collapse to "LED_Other", and 1 and 12 both yield
            // "LED_Static".
            return HY_LED_EFFECT_IMAGES[effect];
        }
        /// <summary>
        /// 获取灯效Tooltip字符串 HY-OHID 专用
        /// </summary>
        /// <param name="effect">led灯的灯效值</param>
        /// <returns>Tooltip字符串</returns>
        public virtual string GetHyOHIDEffcetImage(byte effect)
        {
            // The HY-OHID table is keyed from 8 to 51 plus 160 (off) and 161, so 0 to 7 and most
            // high bytes throw KeyNotFoundException. Some names repeat, for example 17 and 34 both
            // give "LED_Diffusion", and 11 and 44 both give "LED_Breathing".
            return HY_OHID_LED_EFFECT_IMAGES[effect];
        }

        /// <summary>
        /// 根据灯效值获取语言检索
        /// </summary>
        /// <param name="effect">灯效值</param>
        /// <returns>语言检索</returns>
        public virtual LangLibrary.LangKey GetLanguageId(byte effect)
        {
            // The starting value is what comes back for any byte without a matching case, because
            // the switch below has no default branch.
            LangLibrary.LangKey ruler = LangLibrary.LangKey.SupportKeyNull;
            // Casting a byte to the enum never fails, even for a value the enum does not name.
            // Such a value simply matches no case, so an unknown effect and Off both return
            // SupportKeyNull, and callers cannot tell the two apart from the result.
            switch ((LedEffectIndex)effect)
            {
                // Off is set to SupportKeyNull explicitly, which is the same value the variable
                // already holds.
                case LedEffectIndex.Off:
                    ruler = LangLibrary.LangKey.SupportKeyNull;
                    break;
                // Static maps to the colour key rather than to a key named after the effect.
                case LedEffectIndex.Static:
                    ruler = LangLibrary.LangKey.SupportLedColor;
                    break;
                case LedEffectIndex.Breathing:
                    ruler = LangLibrary.LangKey.SupportLedBreath;
                    break;
                case LedEffectIndex.Neon:
                    ruler = LangLibrary.LangKey.SupportLedNeon;
                    break;
                case LedEffectIndex.Reactive:
                    ruler = LangLibrary.LangKey.SupportLedReactive;
                    break;
                case LedEffectIndex.Wave:
                    ruler = LangLibrary.LangKey.SupportLedWave;
                    break;
                case LedEffectIndex.Raindrop:
                    ruler = LangLibrary.LangKey.SupportLedRaindrop;
                    break;
                // Gather reuses the collision text key, so Gather and collision show the same
                // language string.
                case LedEffectIndex.Gather:
                    ruler = LangLibrary.LangKey.SupportLedCollision;
                    break;
                case LedEffectIndex.Ripple:
                    ruler = LangLibrary.LangKey.SupportLedRipple;
                    break;
                // RunnningLight is spelt as the enum member is declared and must match it exactly.
                case LedEffectIndex.RunnningLight:
                    ruler = LangLibrary.LangKey.SupportLedRunningLight;
                    break;
                case LedEffectIndex.Diffusion:
                    ruler = LangLibrary.LangKey.SupportLedDiffusion;
                    break;
                case LedEffectIndex.Starlit:
                    ruler = LangLibrary.LangKey.SupportLedStarlit;
                    break;
                case LedEffectIndex.Heatup:
                    ruler = LangLibrary.LangKey.SupportLedHeatup;
                    break;
                // Each of the five custom frame slots has its own key, so the five custom entries,
                // which share the single "Custom" image name, still get distinct text.
                case LedEffectIndex.CustomFrame1:
                    ruler = LangLibrary.LangKey.SupportLedCustom;
                    break;
                case LedEffectIndex.CustomFrame2:
                    ruler = LangLibrary.LangKey.SupportLedCustom2;
                    break;
                case LedEffectIndex.CustomFrame3:
                    ruler = LangLibrary.LangKey.SupportLedCustom3;
                    break;
                case LedEffectIndex.CustomFrame4:
                    ruler = LangLibrary.LangKey.SupportLedCustom4;
                    break;
                case LedEffectIndex.CustomFrame5:
                    ruler = LangLibrary.LangKey.SupportLedCustom5;
                    break;
                case LedEffectIndex.StreamingFrame:
                    ruler = LangLibrary.LangKey.SupportLedStreamingFrame;
                    break;
                case LedEffectIndex.Lap:
                    ruler = LangLibrary.LangKey.SupportLedLap;
                    break;
                //odm 新增
                case LedEffectIndex.RainbowW:
                    ruler = LangLibrary.LangKey.SupportLedRainbow;
                    break;
                case LedEffectIndex.LightWave:
                    ruler = LangLibrary.LangKey.SupportLedLightWave;
                    break;
                case LedEffectIndex.SteadyStream:
                    ruler = LangLibrary.LangKey.SupportLedSteadyStream;
                    break;

                // StartUp, AreaReactive and the breath variants get their own keys here.
                // TgLedRegionOld turns these into NotSupportTyping.
                case LedEffectIndex.StartUp:
                    ruler = LangLibrary.LangKey.SupportLedStartUp;
                    break;
                case LedEffectIndex.AreaReactive:
                    ruler = LangLibrary.LangKey.SupportLedAreaReactive;
                    break;

                case LedEffectIndex.LineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;

                case LedEffectIndex.Waterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.Scanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.Heartbeat:
                    ruler = LangLibrary.LangKey.SupportLedHeartbeat;
                    break;
                case LedEffectIndex.Fluxay:
                    ruler = LangLibrary.LangKey.SupportLedFluxay;
                    break;
                case LedEffectIndex.HeartBreath:
                    ruler = LangLibrary.LangKey.SupportLedHeartBreath;
                    break;
                case LedEffectIndex.MoonBreath:
                    ruler = LangLibrary.LangKey.SupportLedMoonBreath;
                    break;
                case LedEffectIndex.StarBreath:
                    ruler = LangLibrary.LangKey.SupportLedStarBreath;
                    break;
                // The Sw-prefixed effects mostly use Support_-prefixed keys, but some reuse the
                // plain keys. SwWaterfall, SwScanning, SwLineReactive, SwAreaReactive, SwHeartbeat
                // and SwFluxay share text with their non-Sw counterparts.
                case LedEffectIndex.SwAudioVisualizer:
                    ruler = LangLibrary.LangKey.Support_LedAudioVisualizer;
                    break;
                case LedEffectIndex.SwEnvironment:
                    ruler = LangLibrary.LangKey.Support_LedEnvironment;
                    break;
                // SwWaterfall shares SupportLedWaterfall with Waterfall, so both effects show
                // identical text.
                case LedEffectIndex.SwWaterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.SwRainScene:
                    ruler = LangLibrary.LangKey.Support_LedRainScene;
                    break;
                // SwScanning reuses the plain scanning key.
                case LedEffectIndex.SwScanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.SwFireworks:
                    ruler = LangLibrary.LangKey.Support_LedFireworks;
                    break;
                case LedEffectIndex.SwCollision:
                    ruler = LangLibrary.LangKey.Support_LedCollision;
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    ruler = LangLibrary.LangKey.Support_LedSingleLightUp;
                    break;
                // SwLineReactive reuses the plain line-reactive key.
                case LedEffectIndex.SwLineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;
                case LedEffectIndex.SwSnake:
                    ruler = LangLibrary.LangKey.Support_LedSnake;
                    break;
                case LedEffectIndex.SwCartoon:
                    ruler = LangLibrary.LangKey.Support_LedCartoon;
                    break;
                case LedEffectIndex.SwFlowersBloom:
                    ruler = LangLibrary.LangKey.Support_LedFlowersBloom;
                    break;
                case LedEffectIndex.SwVortex:
                    ruler = LangLibrary.LangKey.Support_LedVortex;
                    break;
                case LedEffectIndex.SwWindowShades:
                    ruler = LangLibrary.LangKey.Support_LedWindowShades;
                    break;
                case LedEffectIndex.SwFluctuate:
                    ruler = LangLibrary.LangKey.Support_LedFluctuate;
                    break;
                case LedEffectIndex.SwRainbow:
                    ruler = LangLibrary.LangKey.Support_LedRainbow;
                    break;
                // SwAreaReactive keeps the plain AreaReactive key, and this one stays supported in
                // TgLedRegionOld as well.
                case LedEffectIndex.SwAreaReactive:
                    ruler = LangLibrary.LangKey.SupportLedAreaReactive;
                    break;
                case LedEffectIndex.SwHeartbeat:
                    ruler = LangLibrary.LangKey.SupportLedHeartbeat;
                    break;
                case LedEffectIndex.SwFluxay:
                    ruler = LangLibrary.LangKey.SupportLedFluxay;
                    break;
                // Other is the only case here that yields NotSupportTyping.
                case LedEffectIndex.Other:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                // SwSingleOff gets its own key in this method only. The static EffectLanguageId
                // and the TgLedRegionOld override both return SupportKeyNull for it.
                case LedEffectIndex.SwSingleOff:
                    ruler = LangLibrary.LangKey.Support_LedSingleOff;
                    break;
            }
            // The result is never null because the key is an enum value. Unmatched input gives
            // SupportKeyNull, not an exception.
            return ruler;
        }

        /// <summary>
        /// 灯效与语言id的关系
        /// </summary>
        /// <param name="effect">灯效值</param>
        /// <returns>语言id</returns>
        public static LangLibrary.LangKey EffectLanguageId(byte effect)
        {
            // This static copy needs no instance and cannot be overridden, so calling it ignores
            // TgLedRegionOld's changes. Its mapping matches the base GetLanguageId except for
            // SwSingleOff.
            LangLibrary.LangKey ruler = LangLibrary.LangKey.SupportKeyNull;
            // As in the instance method, the cast cannot fail. Bytes without a case land in the
            // explicit default and keep SupportKeyNull.
            switch ((LedEffectIndex)effect)
            {
                // Off and the initial value agree, so an Off effect and an unlisted byte give the
                // same result.
                case LedEffectIndex.Off:
                    ruler = LangLibrary.LangKey.SupportKeyNull;
                    break;
                case LedEffectIndex.Static:
                    ruler = LangLibrary.LangKey.SupportLedColor;
                    break;
                case LedEffectIndex.Breathing:
                    ruler = LangLibrary.LangKey.SupportLedBreath;
                    break;
                case LedEffectIndex.Neon:
                    ruler = LangLibrary.LangKey.SupportLedNeon;
                    break;
                case LedEffectIndex.Reactive:
                    ruler = LangLibrary.LangKey.SupportLedReactive;
                    break;
                case LedEffectIndex.Wave:
                    ruler = LangLibrary.LangKey.SupportLedWave;
                    break;
                case LedEffectIndex.Raindrop:
                    ruler = LangLibrary.LangKey.SupportLedRaindrop;
                    break;
                // Gather again borrows the collision key, matching the instance method.
                case LedEffectIndex.Gather:
                    ruler = LangLibrary.LangKey.SupportLedCollision;
                    break;
                case LedEffectIndex.Ripple:
                    ruler = LangLibrary.LangKey.SupportLedRipple;
                    break;
                case LedEffectIndex.RunnningLight:
                    ruler = LangLibrary.LangKey.SupportLedRunningLight;
                    break;
                case LedEffectIndex.Diffusion:
                    ruler = LangLibrary.LangKey.SupportLedDiffusion;
                    break;
                case LedEffectIndex.Starlit:
                    ruler = LangLibrary.LangKey.SupportLedStarlit;
                    break;
                case LedEffectIndex.Heatup:
                    ruler = LangLibrary.LangKey.SupportLedHeatup;
                    break;
                // Five custom frames map to five distinct custom keys, the same as in
                // GetLanguageId.
                case LedEffectIndex.CustomFrame1:
                    ruler = LangLibrary.LangKey.SupportLedCustom;
                    break;
                case LedEffectIndex.CustomFrame2:
                    ruler = LangLibrary.LangKey.SupportLedCustom2;
                    break;
                case LedEffectIndex.CustomFrame3:
                    ruler = LangLibrary.LangKey.SupportLedCustom3;
                    break;
                case LedEffectIndex.CustomFrame4:
                    ruler = LangLibrary.LangKey.SupportLedCustom4;
                    break;
                case LedEffectIndex.CustomFrame5:
                    ruler = LangLibrary.LangKey.SupportLedCustom5;
                    break;
                case LedEffectIndex.StreamingFrame:
                    ruler = LangLibrary.LangKey.SupportLedStreamingFrame;
                    break;
                case LedEffectIndex.Lap:
                    ruler = LangLibrary.LangKey.SupportLedLap;
                    break;
                //odm 新增
                case LedEffectIndex.RainbowW:
                    ruler = LangLibrary.LangKey.SupportLedRainbow;
                    break;
                case LedEffectIndex.LightWave:
                    ruler = LangLibrary.LangKey.SupportLedLightWave;
                    break;
                case LedEffectIndex.SteadyStream:
                    ruler = LangLibrary.LangKey.SupportLedSteadyStream;
                    break;

                // StartUp through StarBreath keep their supported keys in this static version,
                // whatever the runtime type of the region is.
                case LedEffectIndex.StartUp:
                    ruler = LangLibrary.LangKey.SupportLedStartUp;
                    break;
                case LedEffectIndex.AreaReactive:
                    ruler = LangLibrary.LangKey.SupportLedAreaReactive;
                    break;

                case LedEffectIndex.LineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;

                case LedEffectIndex.Waterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.Scanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.Heartbeat:
                    ruler = LangLibrary.LangKey.SupportLedHeartbeat;
                    break;
                case LedEffectIndex.Fluxay:
                    ruler = LangLibrary.LangKey.SupportLedFluxay;
                    break;
                case LedEffectIndex.HeartBreath:
                    ruler = LangLibrary.LangKey.SupportLedHeartBreath;
                    break;
                case LedEffectIndex.MoonBreath:
                    ruler = LangLibrary.LangKey.SupportLedMoonBreath;
                    break;
                case LedEffectIndex.StarBreath:
                    ruler = LangLibrary.LangKey.SupportLedStarBreath;
                    break;
                // The Sw-effect mappings here are the same case for case as the instance method,
                // including the reused plain keys for waterfall, scanning, line reactive, area
                // reactive, heartbeat and fluxay.
                case LedEffectIndex.SwAudioVisualizer:
                    ruler = LangLibrary.LangKey.Support_LedAudioVisualizer;
                    break;
                case LedEffectIndex.SwEnvironment:
                    ruler = LangLibrary.LangKey.Support_LedEnvironment;
                    break;
                case LedEffectIndex.SwWaterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.SwRainScene:
                    ruler = LangLibrary.LangKey.Support_LedRainScene;
                    break;
                case LedEffectIndex.SwScanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.SwFireworks:
                    ruler = LangLibrary.LangKey.Support_LedFireworks;
                    break;
                case LedEffectIndex.SwCollision:
                    ruler = LangLibrary.LangKey.Support_LedCollision;
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    ruler = LangLibrary.LangKey.Support_LedSingleLightUp;
                    break;
                case LedEffectIndex.SwLineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;
                case LedEffectIndex.SwSnake:
                    ruler = LangLibrary.LangKey.Support_LedSnake;
                    break;
                case LedEffectIndex.SwCartoon:
                    ruler = LangLibrary.LangKey.Support_LedCartoon;
                    break;
                case LedEffectIndex.SwFlowersBloom:
                    ruler = LangLibrary.LangKey.Support_LedFlowersBloom;
                    break;
                case LedEffectIndex.SwVortex:
                    ruler = LangLibrary.LangKey.Support_LedVortex;
                    break;
                case LedEffectIndex.SwWindowShades:
                    ruler = LangLibrary.LangKey.Support_LedWindowShades;
                    break;
                case LedEffectIndex.SwFluctuate:
                    ruler = LangLibrary.LangKey.Support_LedFluctuate;
                    break;
                case LedEffectIndex.SwRainbow:
                    ruler = LangLibrary.LangKey.Support_LedRainbow;
                    break;
                case LedEffectIndex.SwAreaReactive:
                    ruler = LangLibrary.LangKey.SupportLedAreaReactive;
                    break;
                case LedEffectIndex.SwHeartbeat:
                    ruler = LangLibrary.LangKey.SupportLedHeartbeat;
                    break;
                case LedEffectIndex.SwFluxay:
                    ruler = LangLibrary.LangKey.SupportLedFluxay;
                    break;
                // Other gives NotSupportTyping, the same as in both instance mappings.
                case LedEffectIndex.Other:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                // SwSingleOff assigns nothing and leaves SupportKeyNull, unlike the base
                // GetLanguageId, which returns Support_LedSingleOff.
                case LedEffectIndex.SwSingleOff:
                    break;
                // Any other value also keeps SupportKeyNull, so unknown bytes never throw here.
                default:
                    break;
            }
            // The returned key is SupportKeyNull for Off, for SwSingleOff and for every unlisted
            // byte.
            return ruler;
        }
        #endregion
        /// <summary>
        /// led id
        /// </summary>
        public byte LedId;

        /// <summary>
        /// 绑定KeyInfo的ID
        /// </summary>
        public int ID;
        /// <summary>
        /// 灯区域名称NAME
        /// </summary>
        public int NameId;

        /// <summary>
        /// 当前效果
        /// </summary>
        public byte ActiveEffect;

        /// <summary>
        /// 低3位表示亮度等级,4、5位表示呼吸呼吸频率,高2位常亮不使用
        /// </summary>
        public byte Flag;

        /// <summary>
        ///　速度
        /// </summary>
        public byte Speed;

        /// <summary>
        ///　亮度
        /// </summary>
        public byte Brightness;

        /// <summary>
        /// 0：默认。默认值。也是odm v1版本的键盘值；1：网口结构；2：网口结构带pwm调节；3: 单灯结构；4：单灯结构带pwm调节
        /// </summary>
        public byte LedType;

        /// <summary>
        /// 灯效支持速度，如果当前灯效不支持速度，则默认值写0
        /// </summary>
        public byte Fps;

        /// <summary>
        ///效果列表
        /// </summary>
        public List<byte> EffectList = new List<byte>();

        /// <summary>
        /// 灯效支持的颜色,0灯效不支持变色
        /// </summary>
        public List<byte> ColorList = new List<byte>();

        /// <summary>
        /// x=x轴led数量，y=y轴的led数量
        /// </summary>
        public byte MatrixX;

        /// <summary>
        /// x=x轴led数量，y=y轴的led数量
        /// </summary>
        public byte MatrixY;

        //灯效相关的参数
        private Color[,] _ledMatrix;

        //灯效相关的参数
        private MatrixYParam _ledDynamic = new MatrixYParam();

        /// <summary>
        /// 关于Led的动态数值
        /// </summary>
        public Color[,] LedFramMatrix
        {
            // Holds null until InitLedDynamicParam runs. After that it is indexed [x, y], with the
            // first dimension sized by MatrixX and the second by MatrixY.
            get { return _ledMatrix; }
        }

        /// <summary>
        ///　初始化动态数值
        /// </summary>
        public void InitLedDynamicParam()
        {
            // Allocates a fresh MatrixX by MatrixY grid of default Color values (all channels 0)
            // and drops any earlier frame. For example, MatrixX = 21 and MatrixY = 6 give 126
            // cells. If either is 0 the array is empty, and changing the sizes later needs another
            // call, or the frame keeps its old dimensions.
            _ledMatrix = new Color[MatrixX, MatrixY];

        }


        /// <summary>
        ///　拷贝颜色List
        /// </summary>
        /// <param name="colorList">拷贝的颜色List</param>
        public void CopyColorList(List<byte> colorList)
        {
            // Builds a new list from the argument, so adding or removing items in the caller's
            // list afterwards does not change ColorList. A null argument makes the List
            // constructor throw ArgumentNullException.
            this.ColorList = new List<byte>(colorList);
        }

        /// <summary>
        /// Led灯效的动态参数
        /// </summary>
        public MatrixYParam LedDynamic
        {
            // Starts as a newly constructed MatrixYParam from the field initialiser, so a read
            // before any set returns that instance rather than null.
            get
            {
                return _ledDynamic;
            }
            set
            {
                // Replaces the stored value with whatever is passed, including null. Nothing here
                // checks it against MatrixX or MatrixY.
                _ledDynamic = value;
            }
        }
    }

    /// <summary>
    /// Region variant that changes only GetEffcetImage and GetLanguageId. GetHyEffcetImage,
    /// GetHyOHIDEffcetImage and the static EffectLanguageId are inherited unchanged.
    /// </summary>
    public class TgLedRegionOld : TgLedRegion
    {
        /// <summary>
        /// 获取灯效Tooltip字符串
        /// </summary>
        /// <param name="effect">led灯的灯效值</param>
        /// <returns>Tooltip字符串</returns>
        public override string GetEffcetImage(byte effect)
        {
            // The result is picked in two branches and returned once.
            string ruler;
            // Effect byte 9 is shown with table entry 3, so it gets the "Neon" image name instead
            // of "RunningLight". Every other byte goes through the base table unchanged and still
            // throws KeyNotFoundException when unmapped.
            if (effect == 9)//旧的灯光在odm中统一换成3
                ruler = LED_EFFECT_IMAGES[3];
            else
                ruler =  LED_EFFECT_IMAGES[effect];
            // For example, effect 9 returns "Neon", while effect 2 returns "Breathing", exactly as
            // the base method does.
            return ruler;
        }
        /// <summary>
        /// 根据灯效值获取语言检索
        /// </summary>
        /// <param name="effect">灯效值</param>
        /// <returns>语言检索</returns>
        public override LangLibrary.LangKey GetLanguageId(byte effect)
        {
            // Same pattern as the base method: the value starts as SupportKeyNull and is only
            // changed by a matching case.
            LangLibrary.LangKey ruler = LangLibrary.LangKey.SupportKeyNull;
            switch ((LedEffectIndex)effect)
            {
                case LedEffectIndex.Off:
                    ruler = LangLibrary.LangKey.SupportKeyNull;
                    break;
                case LedEffectIndex.Static:
                    ruler = LangLibrary.LangKey.SupportLedColor;
                    break;
                case LedEffectIndex.Breathing:
                    ruler = LangLibrary.LangKey.SupportLedBreath;
                    break;
                case LedEffectIndex.Neon:
                    ruler = LangLibrary.LangKey.SupportLedNeon;
                    break;
                case LedEffectIndex.Reactive:
                    ruler = LangLibrary.LangKey.SupportLedReactive;
                    break;
                case LedEffectIndex.Wave:
                    ruler = LangLibrary.LangKey.SupportLedWave;
                    break;
                case LedEffectIndex.Raindrop:
                    ruler = LangLibrary.LangKey.SupportLedRaindrop;
                    break;
                case LedEffectIndex.Gather:
                    ruler = LangLibrary.LangKey.SupportLedCollision;
                    break;
                case LedEffectIndex.Ripple:
                    ruler = LangLibrary.LangKey.SupportLedRipple;
                    break;
                // RunnningLight uses the Neon key here, where the base method uses the
                // running-light key; this matches the Neon image given to byte 9 above.
                case LedEffectIndex.RunnningLight:
                    ruler = LangLibrary.LangKey.SupportLedNeon;
                    break;
                case LedEffectIndex.Diffusion:
                    ruler = LangLibrary.LangKey.SupportLedDiffusion;
                    break;
                case LedEffectIndex.Starlit:
                    ruler = LangLibrary.LangKey.SupportLedStarlit;
                    break;
                case LedEffectIndex.Heatup:
                    ruler = LangLibrary.LangKey.SupportLedHeatup;
                    break;
                case LedEffectIndex.CustomFrame1:
                    ruler = LangLibrary.LangKey.SupportLedCustom;
                    break;
                case LedEffectIndex.CustomFrame2:
                    ruler = LangLibrary.LangKey.SupportLedCustom2;
                    break;
                case LedEffectIndex.CustomFrame3:
                    ruler = LangLibrary.LangKey.SupportLedCustom3;
                    break;
                case LedEffectIndex.CustomFrame4:
                    ruler = LangLibrary.LangKey.SupportLedCustom4;
                    break;
                case LedEffectIndex.CustomFrame5:
                    ruler = LangLibrary.LangKey.SupportLedCustom5;
                    break;
                case LedEffectIndex.StreamingFrame:
                    ruler = LangLibrary.LangKey.SupportLedStreamingFrame;
                    break;
                case LedEffectIndex.Lap:
                    ruler = LangLibrary.LangKey.SupportLedLap;
                    break;
                //odm 新增
                case LedEffectIndex.RainbowW:
                    ruler = LangLibrary.LangKey.SupportLedRainbow;
                    break;
                case LedEffectIndex.LightWave:
                    ruler = LangLibrary.LangKey.SupportLedLightWave;
                    break;
                case LedEffectIndex.SteadyStream:
                    ruler = LangLibrary.LangKey.SupportLedSteadyStream;
                    break;

                // StartUp, AreaReactive, Heartbeat, Fluxay, HeartBreath, MoonBreath and StarBreath
                // all report NotSupportTyping in this variant. Their Sw counterparts that appear
                // below, SwAreaReactive, SwHeartbeat and SwFluxay, keep supported keys.
                case LedEffectIndex.StartUp:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                case LedEffectIndex.AreaReactive:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;

                // LineReactive, Waterfall and Scanning stay supported here, with the same keys as
                // in the base method.
                case LedEffectIndex.LineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;

                case LedEffectIndex.Waterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.Scanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.Heartbeat:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                case LedEffectIndex.Fluxay:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                case LedEffectIndex.HeartBreath:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                case LedEffectIndex.MoonBreath:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                case LedEffectIndex.StarBreath:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                // The Sw-effect cases match the base method one for one.
                case LedEffectIndex.SwAudioVisualizer:
                    ruler = LangLibrary.LangKey.Support_LedAudioVisualizer;
                    break;
                case LedEffectIndex.SwEnvironment:
                    ruler = LangLibrary.LangKey.Support_LedEnvironment;
                    break;
                case LedEffectIndex.SwWaterfall:
                    ruler = LangLibrary.LangKey.SupportLedWaterfall;
                    break;
                case LedEffectIndex.SwRainScene:
                    ruler = LangLibrary.LangKey.Support_LedRainScene;
                    break;
                case LedEffectIndex.SwScanning:
                    ruler = LangLibrary.LangKey.SupportLedScanning;
                    break;
                case LedEffectIndex.SwFireworks:
                    ruler = LangLibrary.LangKey.Support_LedFireworks;
                    break;
                case LedEffectIndex.SwCollision:
                    ruler = LangLibrary.LangKey.Support_LedCollision;
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    ruler = LangLibrary.LangKey.Support_LedSingleLightUp;
                    break;
                case LedEffectIndex.SwLineReactive:
                    ruler = LangLibrary.LangKey.SupportLedLineReactive;
                    break;
                case LedEffectIndex.SwSnake:
                    ruler = LangLibrary.LangKey.Support_LedSnake;
                    break;
                case LedEffectIndex.SwCartoon:
                    ruler = LangLibrary.LangKey.Support_LedCartoon;
                    break;
                case LedEffectIndex.SwFlowersBloom:
                    ruler = LangLibrary.LangKey.Support_LedFlowersBloom;
                    break;
                case LedEffectIndex.SwVortex:
                    ruler = LangLibrary.LangKey.Support_LedVortex;
                    break;
                case LedEffectIndex.SwWindowShades:
                    ruler = LangLibrary.LangKey.Support_LedWindowShades;
                    break;
                case LedEffectIndex.SwFluctuate:
                    ruler = LangLibrary.LangKey.Support_LedFluctuate;
                    break;
                case LedEffectIndex.SwRainbow:
                    ruler = LangLibrary.LangKey.Support_LedRainbow;
                    break;
                case LedEffectIndex.SwAreaReactive:
                    ruler = LangLibrary.LangKey.SupportLedAreaReactive;
                    break;
                case LedEffectIndex.SwHeartbeat:
                    ruler = LangLibrary.LangKey.SupportLedHeartbeat;
                    break;
                case LedEffectIndex.SwFluxay:
                    ruler = LangLibrary.LangKey.SupportLedFluxay;
                    break;
                // Other gives NotSupportTyping, as in the base method.
                case LedEffectIndex.Other:
                    ruler = LangLibrary.LangKey.NotSupportTyping;
                    break;
                // SwSingleOff is set explicitly to SupportKeyNull, the same value the default
                // branch leaves, where the base method returns Support_LedSingleOff.
                case LedEffectIndex.SwSingleOff:
                    ruler = LangLibrary.LangKey.SupportKeyNull;
                    break;
                default:
                    break;
            }

            // Unmatched bytes return SupportKeyNull, as in the base method.
            return ruler;
        }
    }
}
#endregion
