/*
 * Builds and stores per-game key travel settings as bytes: a quick-travel key list, pressed and
 * released values for that quick set, and a per-key table of single-key travel values.
 * GetGameProfile picks one of several hard-coded presets by ProfileType and returns it as a new
 * object, leaving the instance it is called on unchanged. The per-key table is held in a
 * dictionary that serialization skips, so it is mirrored into two parallel lists that are
 * persisted. GetKeyParamValueParam rebuilds those lists from the dictionary, and Reset empties
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Windows;
using System.Xml;

namespace BelteTor
{
    /// <summary>
    /// XmlInclude registers ProfileType with XmlSerializer so the GmType element can be written and
    /// read back.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProfileType))]
    public class HyTravelProfile
    {
        /// <summary>
        /// Game profile type
        /// </summary>
        [XmlElement("GmType")]
        public ProfileType GmType;

        /// <summary>
        /// Travel for quick value
        /// </summary>
        public byte QuickTPressedTravel;
        /// <summary>
        /// Release counterpart of QuickTPressedTravel; every preset sets both to the same value
        /// except Game_AdvanceFPS, which uses 0x02 pressed and 0x04 released.
        /// </summary>
        public byte QuickTReleaseTravel;

        /// <summary>
        /// Skipped by both XmlSerializer and binary serialization, so a deserialized profile starts
        /// with this empty dictionary while the two lists below carry the saved pairs.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public Dictionary<byte, byte> SingleTravelDict = new Dictionary<byte, byte>();
        /// <summary>
        /// SingleTravelKeys[i] and SingleTravels[i] together form one key/value pair from
        /// SingleTravelDict, so both lists must keep the same length and order.
        /// </summary>
        public List<byte> SingleTravelKeys = new List<byte>();
        public List<byte> SingleTravels = new List<byte>();
        public List<byte> QuickTravelList = new List<byte>();

        /// <summary>
        /// Only the two FPS presets set this (0x1e and 0x0a); every other preset leaves it at 0.
        /// </summary>
        public byte QuickInitTravel;

        /// <summary>
        /// Only the two FPS presets set this, to 0x64; every other preset leaves it at 0.
        /// </summary>
        public byte GlobalTravel;

        /// <summary>
        /// Obtain the game profile
        /// </summary>
        /// <param name="type">Profile type</param>
        public HyTravelProfile GetGameProfile(ProfileType type)
        {
            // Every preset fills a fresh object. A ProfileType that matches no branch, such as
            // Normal, gets empty lists and all byte fields at 0, and no branch assigns GmType.
            HyTravelProfile travelProfile = new HyTravelProfile();
            if (type == ProfileType.Game_WLDL)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0x1e,0x0a},
                    {0x1f,0x0a},
                    {0x20,0x0a},
                    {0x21,0x0a},
                    {0x14,0x0a},
                    {0x08,0x0a},
                    {0x0a,0x0a},
                    {0xE1,0x0a},
                    {0x1b,0x0a},
                    {0x06,0x0a},
                    {0xE0,0x0a},
                    {0xE3,0x1e},
                    {0x2c,0x0a},
                };
                // Each entry goes into both lists in the same iteration, so keys and values stay
                // index-aligned; the lists start empty from their field initializers, so no
                // clearing is needed first.
                foreach (var travel in travelProfile.SingleTravelDict)
                {
                    travelProfile.SingleTravelKeys.Add(travel.Key);
                    travelProfile.SingleTravels.Add(travel.Value);
                }
                travelProfile.QuickTPressedTravel = 0x05;
                travelProfile.QuickTReleaseTravel = 0x05;
            }
            else if (type == ProfileType.Game_WLLT_BASIC)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0xE0,0x0a},
                    {0xE4,0x0a},
                    {0xE3,0x23},
                };
                // These lists are written out by hand instead of being copied from the dictionary,
                // so any edit to the three entries above must be repeated here in the same order.
                travelProfile.SingleTravelKeys = new List<byte>() { 0xE0, 0xE4, 0xE3 };
                travelProfile.SingleTravels = new List<byte>() { 0x0a, 0x0a, 0x23 };
                travelProfile.QuickTPressedTravel = 0x08;
                travelProfile.QuickTReleaseTravel = 0x08;
            }
            else if (type == ProfileType.Game_CSGO_BASIC)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0xE0,0x0a},
                    {0xE4,0x0a},
                    {0xE3,0x23},
                    {0x21,0x0a},
                };
                // These are hand-written copies of the four dictionary entries above, so edit them
                // together with the dictionary.
                travelProfile.SingleTravelKeys = new List<byte>() { 0xE0, 0xE4, 0xE3, 0x21 };
                travelProfile.SingleTravels = new List<byte>() { 0x0a, 0x0a, 0x23, 0x0a };
                travelProfile.QuickTPressedTravel = 0x08;
                travelProfile.QuickTReleaseTravel = 0x08;
            }
            else if (type == ProfileType.Game_CSGO)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0x1e,0x0c},
                    {0x1f,0x0c},
                    {0x20,0x0c},
                    {0x21,0x08},
                    {0x22,0x08},
                    {0x23,0x0c},
                    {0x24,0x0c},
                    {0x25,0x0c},
                    {0x26,0x0c},
                    {0x27,0x0c},
                    {0x14,0x0a},
                    {0x08,0x0a},
                    {0x15,0x0a},
                    {0x0a,0x0a},
                    {0xE1,0x0a},
                    {0xE0,0x0a},
                    {0xE3,0x1e},
                    {0x2c,0x0c},
                };
                foreach (var travel in travelProfile.SingleTravelDict)
                {
                    travelProfile.SingleTravelKeys.Add(travel.Key);
                    travelProfile.SingleTravels.Add(travel.Value);
                }
                travelProfile.QuickTPressedTravel = 0x05;
                travelProfile.QuickTReleaseTravel = 0x05;
            }
            else if (type == ProfileType.Game_APEX)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0x1e,0x0c},
                    {0x1f,0x0c},
                    {0x20,0x0c},
                    {0x21,0x08},
                    {0x2b,0x0a},
                    {0x14,0x0a},
                    {0x08,0x0a},
                    {0x15,0x0a},
                    {0x1c,0x0a},
                    {0x09,0x0a},
                    {0x0a,0x0a},
                    {0x0b,0x0a},
                    {0xE1,0x0a},
                    {0x1d,0x0a},
                    {0x1b,0x0a},
                    {0x06,0x05},
                    {0x19,0x0a},
                    {0x10,0x0a},
                    {0xE0,0x0a},
                    {0xE3,0x1e},
                    {0x2c,0x08},
                };
                foreach (var travel in travelProfile.SingleTravelDict)
                {
                    travelProfile.SingleTravelKeys.Add(travel.Key);
                    travelProfile.SingleTravels.Add(travel.Value);
                }
                travelProfile.QuickTPressedTravel = 0x05;
                travelProfile.QuickTReleaseTravel = 0x05;
            }
            else if (type == ProfileType.Game_Rainbow)
            {
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    {0x1e,0x0c},
                    {0x1f,0x0c},
                    {0x20,0x08},
                    {0x22,0x0c},
                    {0x23,0x0c},
                    {0x14,0x0a},
                    {0x08,0x0a},
                    {0x15,0x0a},
                    {0x09,0x0a},
                    {0x0a,0x0a},
                    {0xE1,0x0a},
                    {0x06,0x0a},
                    {0x19,0x0a},
                    {0xE0,0x0a},
                    {0xE3,0x1e},
                    {0xE2,0x0a},
                    {0x2c,0x0c},
                };
                foreach (var travel in travelProfile.SingleTravelDict)
                {
                    travelProfile.SingleTravelKeys.Add(travel.Key);
                    travelProfile.SingleTravels.Add(travel.Value);
                }
                travelProfile.QuickTPressedTravel = 0x05;
                travelProfile.QuickTReleaseTravel = 0x05;
            }
            else if (type == ProfileType.Game_FPS)
            {
                // Neither FPS preset fills the per-key table, so SingleTravelDict and both lists
                // stay empty; these presets set GlobalTravel and QuickInitTravel instead.
                travelProfile.GlobalTravel = 0x64;
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                travelProfile.QuickInitTravel = 0x1e;
                travelProfile.QuickTPressedTravel = 0x0a;
                travelProfile.QuickTReleaseTravel = 0x0a;
            }
            else if (type == ProfileType.Game_AdvanceFPS)
            {
                travelProfile.GlobalTravel = 0x64;
                travelProfile.QuickTravelList = new List<byte>() { 0x1a, 0x04, 0x16, 0x07 };
                // This is the only preset where the pressed value (0x02) and the released value
                // (0x04) differ.
                travelProfile.QuickInitTravel = 0x0a;
                travelProfile.QuickTPressedTravel = 0x02;
                travelProfile.QuickTReleaseTravel = 0x04;
            }

            return travelProfile;
        }

        /// <summary>
        /// Obtain key and stroke parameters
        /// </summary>
        public void GetKeyParamValueParam()
        {
            // Both lists are replaced with new lists taken from the dictionary's Keys and Values,
            // which enumerate in matching order. On a deserialized profile the dictionary is
            // empty, so calling this before refilling the dictionary leaves both lists empty.
            SingleTravelKeys = SingleTravelDict.Keys.ToList();
            SingleTravels = SingleTravelDict.Values.ToList();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // Only GmType and the three lists are reset; SingleTravelDict and the byte fields keep
            // their values, so calling GetKeyParamValueParam afterwards restores the single-key
            // lists from the dictionary.
            GmType = ProfileType.Normal;
            SingleTravelKeys = new List<byte>();
            SingleTravels = new List<byte>();
            QuickTravelList = new List<byte>();
        }
    }
}
