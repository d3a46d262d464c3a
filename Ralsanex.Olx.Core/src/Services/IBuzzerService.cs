/*
 * Sets a write-only tone frequency and time, then plays the tone; SetToneAndDuration returns the
 * service so calls can be chained.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface IBuzzerService
    {
        ushort Frequency { set;}
        ushort Time { set; }

        bool Enable { get; set; }

        void PlayTone();

        IBuzzerService SetToneAndDuration(ushort frequency, ushort time);
    }
}
