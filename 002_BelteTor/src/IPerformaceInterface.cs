namespace BelteTor
{
    public interface IPerformaceInterface
    {
        /// <summary>
        /// 外设的高性能模式 高低性能状态
        /// </summary>
        byte PerformaceStatus { get; set; }
    }
}
