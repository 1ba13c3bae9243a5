/*
 * Holds the text being typed in the chat input, which starts empty rather than null.
 */
namespace AI.Models;
public class ChatInputModel
{
    public string Message { get; set; } = string.Empty;
}
