/*
 * Lists the stages a gridding parameter card's Phase can take.
 */
namespace AI.Models.SpecialMessages;

public enum GriddingParamCardPhase
{
    Loading,
    Ready,
    Generating,
    Done,
    Error
}
