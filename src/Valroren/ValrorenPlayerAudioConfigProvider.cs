/*
 * Reads mute settings as flags. Each channel counts as enabled unless all of its mute bits are
 * set.
 */
using Match3;
using FendaDex.InteractionAndInterface;

namespace Valroren
{
  public class ValrorenPlayerAudioConfigProvider : IPlayerAudioConfigProvider
  {
    public bool IsSoundFXEnabled
    {
      get
      {
        return (PlayerStatus.GetMuteStatus() & MuteSettings.MuteSFX) != MuteSettings.MuteSFX;
      }
    }

    public bool IsMusicEnabled
    {
      get
      {
        return (PlayerStatus.GetMuteStatus() & MuteSettings.MuteBGM) != MuteSettings.MuteBGM;
      }
    }
  }
}
