/*
 * Base for info windows about a person. onSetupWindow titles the window with the person's name,
 * adds rename and favorite buttons to the titlebar, and binds every child person tab, inactive
 * ones included. It also subscribes to favorite and name changes, and onWindowClose unsubscribes
 * unless the game is quitting. Update makes the person think a special thought at random intervals
 * and keeps the highlight in step with the person's shouldNotBeHighlighted flag. Renaming and
 * favoriting go through commands, and the person's events push the results back to the titlebar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public abstract class PersonInfoWindow<P> : ObjectInfoWindow<P>
    where P : Person
  {
    private float specialThoughtCountdown;
    private Toggle favoriteToggle;

    protected override void onWindowClose(UIWindowFrame window)
    {
      base.onWindowClose(window);
      if (GameController.Instance.isQuittingGame)
        return;
      getObject().OnIsFavoriteChanged -= new Person.OnIsFavoriteChangedHandler(onFavoriteChanged);
      getObject().OnNameChanged -= new Person.OnNameChangedHandler(updateWindowTitle);
    }

    protected override void onSetupWindow()
    {
      base.onSetupWindow();
      updateWindowTitle(getObject());
      Button renameButton = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
      renameButton.onClick.AddListener(new UnityAction(rename));
      windowFrame.addTitlebarButtonLeft(renameButton.gameObject);
      favoriteToggle = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarFavoriteToggleGO);
      favoriteToggle.isOn = getObject().isFavorite;
      favoriteToggle.onValueChanged.AddListener(new UnityAction<bool>(changeFavorite));
      windowFrame.addTitlebarButtonLeft(favoriteToggle.gameObject);
      getObject().OnIsFavoriteChanged += new Person.OnIsFavoriteChangedHandler(onFavoriteChanged);
      getObject().OnNameChanged += new Person.OnNameChangedHandler(updateWindowTitle);
      foreach (ObjectInfoTab<Person> tab in GetComponentsInChildren<ObjectInfoTab<Person>>(true))
        tab.setObject(getObject());
      resetSpecialThoughtCountdown();
    }

    protected override List<Renderer> getRenderersToHighlight()
    {
      List<Renderer> renderersToHighlight = new List<Renderer>();
      foreach (Renderer childRenderer in getObject().GetComponentsInChildren<Renderer>(true))
      {
        if (childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer)
        {
          Item item = childRenderer.GetComponentInParent<Item>();
          // Keeps renderers that belong to no Item or to a wearable product, so the person's own
          // meshes and worn items are highlighted while other items in the hierarchy are not.
          if (!((Object) item != (Object) null) || item is WearableProduct)
            renderersToHighlight.Add(childRenderer);
        }
      }
      return renderersToHighlight;
    }

    protected override bool shouldBeHighlighted(P person) => !person.shouldNotBeHighlighted && base.shouldBeHighlighted(person);

    protected override int getHighlightCustomColorSlot() => 2;

    private void updateWindowTitle(Person person) => windowFrame.setTitle(person.getNameForUI());

    private void rename()
    {
      PersonRenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<PersonRenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.personRenameWindowGO);
      renameWindow.setName(getObject().forename, getObject().nickname, getObject().surname);
      renameWindow.OnConfirmed += new PersonRenameWindow.OnConfirmedHandler(onNameChanged);
    }

    private void onFavoriteChanged(Person person)
    {
      // Updates the toggle without notifying, so reflecting a change does not call changeFavorite
      // and queue another command.
      favoriteToggle.SetIsOnWithoutNotify(person.isFavorite);
      updateWindowTitle(person);
    }

    private void changeFavorite(bool enabled)
    {
      // No command is sent when the person's state already matches the toggle.
      if (getObject().isFavorite == enabled)
        return;
      CommandController.Instance.addCommand(new PersonChangeFavoriteCommand(getObject(), enabled));
    }

    public void onNameChanged(string firstName, string nickname, string lastName) => CommandController.Instance.addCommand(new PersonChangeNameCommand(getObject(), firstName, nickname, lastName));

    /// <summary>
    /// The integer overload of Random.Range excludes its maximum, so the next thought comes after
    /// 30 to 159 seconds.
    /// </summary>
    private void resetSpecialThoughtCountdown() => specialThoughtCountdown = Random.Range(30, 160);

    protected virtual void Update()
    {
      // Counts down in unscaled time, so the interval runs in real seconds regardless of game
      // speed.
      specialThoughtCountdown -= Time.unscaledDeltaTime;
      if ((double) specialThoughtCountdown < 0.0)
      {
        resetSpecialThoughtCountdown();
        getObject().thinkSpecialThought();
      }
      // Thoughts keep ticking while the window closes, but the highlight is left alone.
      if (closingWindow)
        return;
      bool shouldNotBeHighlighted = getObject().shouldNotBeHighlighted;
      // The highlight is added or removed only when its presence disagrees with the flag, so each
      // frame changes it at most once.
      if (highlightHandle != null & shouldNotBeHighlighted)
        removeHighlight();
      else if (highlightHandle == null && !shouldNotBeHighlighted)
        addHighlight();
    }

    protected override void addHighlight()
    {
      base.addHighlight();
      // Baked animations are blocked while the person is highlighted and allowed again when the
      // highlight is removed.
      getObject().preventUseBakedAnimations = true;
    }

    protected override void removeHighlight()
    {
      base.removeHighlight();
      getObject().preventUseBakedAnimations = false;
    }
  }
}
