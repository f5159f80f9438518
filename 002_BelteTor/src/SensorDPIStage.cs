/*
 * Builds lookup tables that map integer keys to step values for three sensor types, with values in
 * multiples of 50. GetSensorDPIStage is the only public entry point: it picks one private builder
 * by SensorIndex and returns its dictionary. For Sensor_3311 it also adds tagged keys for values
 * above 10000, up to MaxDPi. Each call builds a new dictionary, so callers share no state.
 */
using System.Collections.Generic;

namespace BelteTor
{
    public class SensorDPIStage
    {
        /// <summary>
        /// Walks keys 1 to 235, skips the listed ones, and gives each kept key a running total that
        /// grows by 50.
        /// </summary>
        static Dictionary<int, int> Get_Sensor_3311()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            int i = 0;
            for (int a = 1; a <= 235; a++)
            {
                // Skipping these 35 keys leaves 200 entries, so the last key, 235, maps to 10000.
                // Skipped keys are absent from the result.
                if (a == 7
                    || a == 13
                    || a == 20
                    || a == 26
                    || a == 33
                    || a == 40
                    || a == 46
                    || a == 53
                    || a == 60
                    || a == 66
                    || a == 73
                    || a == 80
                    || a == 86
                    || a == 93
                    || a == 100
                    || a == 106
                    || a == 113
                    || a == 120
                    || a == 126
                    || a == 133
                    || a == 140
                    || a == 146
                    || a == 153
                    || a == 160
                    || a == 166
                    || a == 173
                    || a == 180
                    || a == 186
                    || a == 193
                    || a == 200
                    || a == 206
                    || a == 213
                    || a == 220
                    || a == 226
                    || a == 233)
                {
                    continue;
                }
                // Adding 50 before the insert makes key 1 map to 50. Key 8 maps to 350, not 400,
                // because key 7 was skipped.
                i += 50;
                dic.Add(a, i);
            }
            return dic;
        }

        /// <summary>
        /// Fixed table of 80 entries whose values run from 200 to 8000 in steps of 100. Gaps
        /// between keys are 2 or 3.
        /// </summary>
        static Dictionary<int, int> Get_Sensor_3104()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>()
        {
            {5,200},
            {8,300},
            {11,400},
            {13,500},
            {16,600},
            {18,700},
            {21,800},
            {23,900},
            {26,1000},
            {29,1100},
            {31,1200},
            {34,1300},
            {37,1400},
            {39,1500},
            {42,1600},
            {45,1700},
            {47,1800},
            {50,1900},
            {52,2000},
            {55,2100},
            {58,2200},
            {60,2300},
            {63,2400},
            {66,2500},
            {68,2600},
            {71,2700},
            {74,2800},
            {76,2900},
            {79,3000},
            {82,3100},
            {84,3200},
            {87,3300},
            {89,3400},
            {92,3500},
            {95,3600},
            {97,3700},
            {100,3800},
            {103,3900},
            {105,4000},
            {108,4100},
            {111,4200},
            {113,4300},
            {116,4400},
            {118,4500},
            {121,4600},
            {123,4700},
            {126,4800},
            {129,4900},
            {131,5000},
            {134,5100},
            {137,5200},
            {139,5300},
            {142,5400},
            {145,5500},
            {147,5600},
            {150,5700},
            {152,5800},
            {155,5900},
            {158,6000},
            {160,6100},
            {163,6200},
            {166,6300},
            {168,6400},
            {171,6500},
            {174,6600},
            {176,6700},
            {179,6800},
            {182,6900},
            {184,7000},
            {187,7100},
            {189,7200},
            {192,7300},
            {195,7400},
            {197,7500},
            {200,7600},
            {203,7700},
            {205,7800},
            {208,7900},
            {211,8000}
        };
            return dic;
        }

        /// <summary>
        /// Three blocks of 256 keys share the low byte i, with a different second byte per block.
        /// Values keep climbing by 50 across blocks: key 255 gives 12800, key 0x4400 gives 12850,
        /// and key 0x88FF gives 38400.
        /// </summary>
        static Dictionary<int, int> Get_Sensor_3395()
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            for (int i = 0; i < 256; i++)
            {
                dic.Add(i, (i + 1) * 50);
            }
            for (int i = 0; i < 256; i++)
            {
                dic.Add(i | 0x00004400, (i + 257) * 50);
            }
            for (int i = 0; i < 256; i++)
            {
                dic.Add(i | 0x00008800, (i + 513) * 50);
            }
            return dic;
        }

        public static Dictionary<int, int> GetSensorDPIStage(SensorIndex index, int MaxDPi)
        {
            // This empty dictionary is returned when index matches no case. MaxDPi only matters
            // for Sensor_3311.
            Dictionary<int, int> dic = new Dictionary<int, int>();
            switch (index)
            {
                case SensorIndex.Sensor_3311:
                    dic = Get_Sensor_3311();
                    // For each step of 100 above 10000, finds the base key whose value is half the
                    // target and adds a tagged key for the target. With MaxDPi 10200: i=100 gives
                    // middle 5050 and adds target 10100, then i=200 gives middle 5100 and adds
                    // target 10200.
                    if (MaxDPi > 10000)
                    {
                        for (int i = 100; i <= MaxDPi - 10000; i += 100)
                        {
                            // Every table value is a multiple of 50, so middle always matches
                            // while it is 10000 or less. Once MaxDPi goes above 20000, middle
                            // passes 10000, only the tagged steps match and those steps are skipped.
                            int middle = (10000 + i) / 2;
                            int key = 0;
                            // Every entry is scanned and the last match is kept. Base values are
                            // unique and added entries are above 10000, so at most one base key
                            // matches a middle of 10000 or less.
                            foreach (var item in dic)
                            {
                                if (item.Value == middle)
                                {
                                    key = item.Key;
                                }
                            }
                            if (key != 0 && middle <= 10000)
                            {
                                // Base keys are below 256, so masking with 0xFF leaves them
                                // unchanged, and OR with 0x1100 tags them. Each i gives a
                                // different middle and so a different key, so Add never meets a
                                // duplicate here.
                                dic.Add((key & 0xFF) | 0x1100, 10000 + i);
                            }
                        }
                    }
                    break;
                case SensorIndex.Sensor_3104:
                    dic = Get_Sensor_3104();
                    break;
                case SensorIndex.Sensor_3395:
                    dic = Get_Sensor_3395();
                    break;
            }
            return dic;
        }
    }
}
