/*
 * Uses the same function menu mapping as ButtonParam, except that the wheel match ignores FnLayer.
 */
namespace BelteTor
{
    /// <summary>
    /// 主流鼠标左右键功能菜单项参数
    /// </summary>
    [System.Serializable]
    public class CommonMouseButtonParam : ButtonParam
    {
        public CommonMouseButtonParam(DeviceBase device) : base(device)
        {
        }

        public CommonMouseButtonParam(int id, int keyId, byte functionId, byte[] param, DeviceBase device, bool isCustom = false, bool fnLayer = false) : base(id, keyId, functionId, param, device, isCustom, fnLayer)
        {
        }

        /// <summary>
        /// Example: KeyId 11 with Data[0] 0xFF on the fn layer gives 0 here, but 2 in ButtonParam.
        /// </summary>
        protected override int ParseWheelFunction(byte[] data)
        {
            int result;
            if ((KeyId == 10 && Data[0] == 0x01) ||  (KeyId == 11 && Data[0] == 0xFF))
            {
                result = 0;
            }
            else
            {
                result = 2;
            }
            return result;
        }
    }
}
