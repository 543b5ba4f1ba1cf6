/*
 * Holds one layer's requested Wwise state and what BGMSystem does once playback stops; only Set
 * writes them, always as a pair.
 */
using AK.Wwise;

namespace JalneNix
{
    public class BGMLayerState
    {
        /// <summary>
        /// Wwise 変数に対応します。nullは未指定。
        /// </summary>
        public State BgmState { get; private set; }

        /// <summary>
        /// <see cref="BgmState"/> を設定して再生を開始した後、どのような処理を実行するかを定義します。
        /// </summary>
        public BGMLayerPostBehavior PostBehavior { get; private set; }

        public void Set(State bgmState, BGMLayerPostBehavior postBehavior)
        {
            BgmState = bgmState;
            PostBehavior = postBehavior;
        }
    }
}
