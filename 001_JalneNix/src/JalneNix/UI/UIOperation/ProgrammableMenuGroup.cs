/*
 * A MenuGroup whose button children are relabeled at run time from a list of command strings. Open
 * shows one child per command and reports a click as the child's index. It then activates the
 * group and pushes it onto the manager's menu stack. Close undoes this. Each Open disposes the
 * subscriptions from the previous one.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalneNix.UI.UIOperation {
    public class ProgrammableMenuGroup : MenuGroup {
        private List<IDisposable> CurrentSubscriptions = new List<IDisposable>();

        public void Open(Action<int> onSelected, params string[] commands) {
            EnsureInitialized();
            // Old subscriptions are disposed first, so reopening does not report one click more
            // than once.
            ClearListeners();

            var i = 0;
            foreach (var child in ChildMenuNodes) {
                if (!ReferenceEquals(child, null)) {
                    var childNode = child as DynamicMenuItemButton;
                    // Children past the command count are hidden. With commands "Yes","No" and
                    // three children, the third is hidden. Every child is treated as a button.
                    if (i >= commands.Length) {
                        childNode.gameObject.SetActive(false);
                    }
                    else {
                        childNode.gameObject.SetActive(true);
                        childNode.Text = commands[i];
                        var subscribe = childNode.OnClickAsObservable().Subscribe(_ => {
                            // The reported value is the child's position in ChildMenuNodes, which
                            // includes skipped null entries, so it can differ from the command's
                            // index.
                            onSelected.Invoke(ChildMenuNodes.IndexOf(childNode));
                        });
                        CurrentSubscriptions.Add(subscribe);
                        i++;
                    }
                }
            }

            gameObject.SetActive(true);
            UIOperationManager.Instance.ActiveMenuTreeEnterMenuGroup(this);
        }

        public void Close() {
            ClearListeners();
            UIOperationManager.Instance.ActiveMenuTreeReturnToParentMenu();
            gameObject.SetActive(false);
        }

        private void ClearListeners() {
            foreach (var subscription in CurrentSubscriptions) {
                subscription.Dispose();
            }
            CurrentSubscriptions.Clear();
        }
    }
}
