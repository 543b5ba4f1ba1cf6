/*
 * Trigger pickup: when a collider with a SoulTip enters, DestroySoulTip must return true and
 * MainSystem must exist before the saved player SP rises by one.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Objects;
using UnityEngine;

namespace JalneNix.Entities
{
	public class SoulTipCollector : MonoBehaviour
	{
		private SaveSystem saveSystem;
		
		protected SaveSystem SaveSystem
		{
			get
			{
				if (saveSystem == null)
				{
					saveSystem = SubsystemManager.GetSystem<SaveSystem>();
				}

				return saveSystem;
			}
		}
		
		private void OnTriggerEnter2D(Collider2D collision)
		{
			var soulTip = collision.gameObject.GetComponent<SoulTip>();
			if (soulTip && soulTip.DestroySoulTip() && MainSystem.Instance)
			{
				//SoulTipを取得したときの処理
				SaveSystem.GameContext.s_PlayerInfo.PlayerSP++;
			}
		}
	}
}
