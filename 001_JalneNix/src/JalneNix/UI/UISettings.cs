/*
 * ShowPage shows the page at index and hides all the others, so an index outside the array hides
 * every page. The animations run without being awaited.
 */
using Cysharp.Threading.Tasks;
using Skeu;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UISettings : MonoBehaviour
    {
        [SerializeField] private SkeuAnimatableElement[] pages;

        public void ShowPage(int index)
        {
            for (int i = 0; i < pages.Length; i++)
            {
                if (i == index)
                {
                    pages[i].ShowAsync().Forget();
                }
                else
                {
                    pages[i].HideAsync().Forget();
                }
            }
        }
    }
}
