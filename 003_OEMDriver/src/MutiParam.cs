/*
 * Holds a menu item's ID, the caller's context value and an optional caller object, carried as a
 * context-menu button's Tag.
 */
namespace OEMDriver
{
    /// <summary>
    /// 弹出菜单携带更多参数(ID:菜单中每项的ID,Context:调用者代入参数(一般为-1),Other:调用者的内部对象，一般为界面)
    /// </summary>
    public class MutiParam
    {
        public int ID;
        public int Context;
        public object ParamObject;

        public MutiParam(int id, int context, object obj = null)
        {
            ID = id;
            Context = context;
            ParamObject = obj;
        }
    }
}
