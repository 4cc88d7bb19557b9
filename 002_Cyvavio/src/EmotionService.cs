/// <summary>
/// Asks the native emotion service to play a commander's reaction.
/// </summary>
public static class EmotionService
{
  public static void TriggerCommanderEmotion(ECharacterEmotionEvent emotionEvent, uint commanderId)
  {
    AudioController.PlayCommanderEmotionEvent(emotionEvent, commanderId);
  }
}
