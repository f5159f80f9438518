/*
 * Turns a numeric mouse button key id into localized display text. GetMouseButtonString looks the
 * id up in a fixed table that pairs key ids with language ids. It then passes the resulting
 * LangKey to Language.GetText. Ids missing from the table fall back to language id 171.
 */
using LangLibrary;

namespace BelteTor
{
    public struct ButtonIdString
    {
        public byte KeyId;
        public int LangId;

        public ButtonIdString(byte keyId, int langId)
        {
            KeyId = keyId;
            LangId = langId;
        }
    }

    public struct ButtonKeyIndex
    {
        public int Id;
        public int KeyId;

        public ButtonKeyIndex(int id, int keyId)
        {
            Id = id;
            KeyId = keyId;
        }
    }


    public static class MouseBase
    {
        /// <summary>
        /// The table is searched front to back, so the first entry with a matching KeyId wins.
        /// Several key ids share a language id: 4 and 6 both give 661, and 32 through 39 give the
        /// same 171 as the fallback.
        /// </summary>
        private static ButtonIdString[] s_buttonIdStringList = new ButtonIdString[]
        {
            new ButtonIdString(0,171),
            new ButtonIdString(1,267),
            new ButtonIdString(2,268),
            new ButtonIdString(3,269),
            new ButtonIdString(4,661),
            new ButtonIdString(5,660),
            new ButtonIdString(6,661),
            new ButtonIdString(7,660),
            new ButtonIdString(8,206),
            new ButtonIdString(9,205),
            new ButtonIdString(10,273),
            new ButtonIdString(11,274),
            new ButtonIdString(12,275),
            new ButtonIdString(13,276),
            new ButtonIdString(14,172),
            new ButtonIdString(15,211),
            new ButtonIdString(16,213),
            new ButtonIdString(17,214),
            new ButtonIdString(18,215),
            new ButtonIdString(19,216),
            new ButtonIdString(32,171),
            new ButtonIdString(33,171),
            new ButtonIdString(34,171),
            new ButtonIdString(35,171),
            new ButtonIdString(36,171),
            new ButtonIdString(37,171),
            new ButtonIdString(38,171),
            new ButtonIdString(39,171),
        };


        private static LangKey GetMouseButtonStringLanguageId(int keyId)
        {
            // This is the fallback when nothing matches, including any keyId below 0 or above 255,
            // since KeyId is a byte.
            LangKey result = (LangKey)171;
            for (int i = 0; i < s_buttonIdStringList.Length; i++)
            {
                if (s_buttonIdStringList[i].KeyId == keyId)
                {
                    result = (LangKey)s_buttonIdStringList[i].LangId;
                    break;
                }
            }
            return result;
        }

        public static string GetMouseButtonString(int keyId)
        {
            return Language.GetText(GetMouseButtonStringLanguageId(keyId));
        }
    }
}
