/*
 * Fills a menu from a list of commands while reusing item objects. SetCommands binds each command
 * to an item, creating items from the prefab when the pool is short and deactivating any left
 * over. Each item keeps the command's label and its Submit delegate, and a generic command carries
 * a callback together with the state it will receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.UI
{
    public class UICommandMenuGroup : global::Skeu.SkeuMenuGroup
    {
        [SerializeField] private GameObject menuItemPrefab;

        private List<UICommandMenuItem> items = new List<UICommandMenuItem>();

        /// <summary>
        /// commands is counted once and indexed with ElementAt on every pass, so it must yield the
        /// same sequence each time. Example: with 5 items and 3 commands, items 0-2 are rebound and
        /// shown and items 3-4 are hidden.
        /// </summary>
        public void SetCommands(IEnumerable<UICommandMenuCommand> commands)
        {
            int max = commands.Count();
            for (int i = 0; i < Mathf.Max(max, items.Count); i++)
            {
                //Now Create!!!!!
                if (i >= items.Count)
                {
                    var go = Instantiate(menuItemPrefab, transform);
                    go.transform.SetAsLastSibling();
                    var item = go.GetComponent<UICommandMenuItem>();
                    items.Add(item);

                    item.SetCommand(commands.ElementAt(i));
                }
                //Hide!!!!!!!!!
                else if (i >= max)
                {
                    items[i].gameObject.SetActive(false);
                }
                //Enable!!!!!!!!!!!!
                else
                {
                    items[i].gameObject.SetActive(true);
                    items[i].SetCommand(commands.ElementAt(i));
                }
            }
        }
    }


    /// <summary>
    /// Pairs a label and enabled flag with a callback and the state passed to it on Submit.
    /// </summary>
    public class UICommandMenuCommand<T> : UICommandMenuCommand
    {
        public override string LabelText { get; }
        public override bool Enabled { get; }

        public override void Submit()
        {
            OnSubmit(State);
        }

        public Action<T> OnSubmit { get; }
        public T State { get; }

        public UICommandMenuCommand(string labelText, Action<T> onSubmit, bool enabled, T state)
        {
            LabelText = labelText;
            OnSubmit = onSubmit;
            Enabled = enabled;
            State = state;
        }
    }

    public abstract class UICommandMenuCommand
    {
        public abstract string LabelText { get; }
        public abstract bool Enabled { get; }

        public abstract void Submit();
    }

    public class UICommandMenuItem : global::Skeu.SkeuMenuItem
    {
        [SerializeField] private UnityEngine.UI.Text labelText;

        private Action onSubmit;

        public void SetCommand(UICommandMenuCommand command)
        {
            labelText.text = command.LabelText;
            // Stores the delegate, not the command; OnSubmit does nothing until SetCommand has
            // been called.
            onSubmit = command.Submit;
        }

        protected override void OnSubmit()
        {
            onSubmit?.Invoke();
        }

    }
}
