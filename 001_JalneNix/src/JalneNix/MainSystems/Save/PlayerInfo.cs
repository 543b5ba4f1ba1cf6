/*
 * Player stats record whose keyed properties MessagePack serializes, and which publishes itself on
 * OnValueChanged after every property set. HP and SP are clamped to between 0 and their maximum,
 * both when set directly and when the maximum changes. The maximum therefore has to be in place
 * before the current value for that value to survive.
 */
using System;
using MessagePack;
using UnityEngine;
using UniRx;

namespace JalneNix.MainSystems.Save
{
    [MessagePackObject(false)]
    public class PlayerInfo
    {
        /// <summary>
        /// Emits the instance itself, so subscribers read whichever fields they need. It fires once
        /// per property set, including each of the seven sets made by the constructor.
        /// </summary>
        Subject<PlayerInfo> _OnValueChanged = new Subject<PlayerInfo>();

        [IgnoreMember]
        public IObservable<PlayerInfo> OnValueChanged => _OnValueChanged;

        string playerName;
        string savingPoint;
        int playerLevel;
        int playerHP;
        int playerMaxHP;
        int playerSP;
        int playerMaxSP;

        [Key(0)]
        public string PlayerName {
            get => playerName;
            set {
                playerName = value;
                _OnValueChanged.OnNext(this);
            }
        }

        [Key(1)]
        public string SavingPoint
        {
            get => savingPoint;
            set {
                savingPoint = value;
                _OnValueChanged.OnNext(this);

            }
        }

        [Key(2)]
        public int PlayerLevel {
            get => playerLevel;
            set {
                playerLevel = value;
                _OnValueChanged.OnNext(this);

            }
        }

        [Key(3)]
        public int PlayerHP
        {
            get => playerHP;
            set
            {
                playerHP = value;
                // With a max of 10, setting 15 stores 10 and setting -3 stores 0.
                playerHP = Mathf.Clamp(playerHP, 0, playerMaxHP);
                _OnValueChanged.OnNext(this);

            }
        }

        [Key(4)]
        public int PlayerMaxHP {
            get => playerMaxHP;
            set {
                playerMaxHP = value;
                // Lowering the maximum pulls the current HP down, so HP 8 with the max set to 5
                // becomes 5. Raising the maximum never raises HP.
                playerHP = Mathf.Clamp(playerHP, 0, playerMaxHP);
                _OnValueChanged.OnNext(this);

            }
        }

        [Key(5)]
        public int PlayerSP {
            get => playerSP;
            set {
                playerSP = value;
                playerSP = Mathf.Clamp(playerSP, 0, playerMaxSP);
                _OnValueChanged.OnNext(this);

            }
        }

        [Key(6)]
        public int PlayerMaxSP {
            get => playerMaxSP;
            set {
                playerMaxSP = value;
                playerSP = Mathf.Clamp(playerSP, 0, playerMaxSP);
                _OnValueChanged.OnNext(this);

            }
        }

        /// <summary>
        /// The maxima are assigned before the current values so that the clamps use the intended
        /// bounds. In the other order, HP 10 would clamp against a max of 0 and end as 0.
        /// </summary>
        public PlayerInfo(string playerName, string savingPoint, int playerLevel, int playerHP, int playerMaxHP, int playerSP, int playerMaxSP)
        {
            PlayerName = playerName;
            SavingPoint = savingPoint;
            PlayerLevel = playerLevel;
            PlayerMaxHP = playerMaxHP;
            PlayerHP = playerHP;
            PlayerMaxSP = playerMaxSP;
            PlayerSP = playerSP;
        }
    }
}
