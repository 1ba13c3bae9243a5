namespace AI.Models.SpecialMessages;

/// <summary>
/// 特殊消息（卡片）的公共接口；TypeName 与 SpecialMessageTypes 中的类型名一致
/// </summary>
public interface ISpecialMessage
{
    string Id { get; set; }
    string TypeName { get; }
    bool IsLive { get; }
}
