/*
 * Builder tab base that refreshes its listing whenever the theme filter bar changes and stores
 * collapsed categories in the deco settings list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ThemedBuilderTab : BuilderTab
    {


        [SerializeField] protected ThemeFiltersBar themeFiltersBar;


        protected override void Awake()
        {
            base.Awake();

            themeFiltersBar.OnFiltersChanged += refresh;
        }

        protected override List<string> getCollapsedCategoriesList()
        {
            return Settings.Instance.collapsedDecoCategories;
        }
    }
}
