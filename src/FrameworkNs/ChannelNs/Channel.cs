/*
 * Declares the platform abstraction: a subclass of Channel supplies a description, the player id
 * and one function object for each feature, and InitAsync fills them in. InitAsync returns an
 * IEnumerator, so the caller steps it with MoveNext until it is done, and the subclass can wait
 * between steps. The gamepad text input members do nothing unless a subclass overrides them.
 */
using FrameworkNs.ChannelNs.AchievementNs;
using FrameworkNs.ChannelNs.CloudArchiveNs;
using FrameworkNs.ChannelNs.DLCNs;
using FrameworkNs.ChannelNs.StatisticsNs;

namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// A platform the game runs on. Its function members are set by InitAsync.
    /// </summary>
    public abstract class Channel
    {
        #region Properties.

        public abstract IChannelDescription Description { get; }
        public abstract ICloudArchiveChannelFunction CloudArchive { get; }
        public abstract IStatisticsChannelFunction Statistics { get; }
        public abstract IAchievementChannelFunction Achievement { get; }
        public abstract IDLCChannelFunction DLC { get; }
        public abstract string PlayerId { get; }
        /// <summary>
        /// Only a subclass can set this, and it stays false until one does.
        /// </summary>
        public bool IsSetup { get; protected set; }

        #endregion

        #region Methods.

        /// <summary>
        /// Stepping stops when MoveNext returns false; a caller that stops early leaves the channel
        /// half set up.
        /// </summary>
        public abstract System.Collections.IEnumerator InitAsync();

        /// <summary>
        /// A channel without an on-screen keyboard shows nothing and never calls back.
        /// </summary>
        public virtual void ShowGamepadTextInput(string text, bool password, bool singleLine, string title, uint maxLength, System.Action<string> callback)
        {
        }
        /// <summary>
        /// Does nothing unless overridden, to match the empty ShowGamepadTextInput above.
        /// </summary>
        public virtual void HideGamepadTextInput()
        {
        }

        #endregion
    }

    public interface IChannelFunction
    {
        bool IsSupported { get; }
    }

    public interface IChannelDescription
    {
        string Name { get; }
    }

    public class ChannelDescription : IChannelDescription
    {
        public string Name { get; }

        public ChannelDescription(string name)
        {
            Name = name;
        }
    }
}
