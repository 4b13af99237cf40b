/*
 * Holds the current cursor type as a singleton asset and applies the matching texture and hotspot
 * from its serialized configuration list. setCursorType raises the change event only when the type
 * differs, but re-applies the texture on every call.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Assertions;

public class CursorManager : ScriptableSingleton<CursorManager>
{
    [NonSerialized]
    private CursorType _cursorType;

    public CursorType cursorType
    {
        get { return _cursorType; }
        private set
        {
            _cursorType = value;
        }
    }

    [SerializeField]
    private CursorTypeConfiguration[] cursorTypeConfigurations;

    public void setCursorType(CursorType cursorType)
    {
        // A plain DEFAULT request shows the construct cursor while a builder window is foremost;
        // DEFAULT_FORCE is mapped after this check, so it yields DEFAULT even then.
        if (cursorType == CursorType.DEFAULT && UIWindowsController.Exists && UIWindowsController.Instance.foremostWindowIsBuilderWindow()) {
            cursorType = CursorType.CONSTRUCT;
        }

        // This state just exists to invalidate the cursor.
        // When displaying, use default instead.
        if (cursorType == CursorType.DEFAULT_FORCE) {
            cursorType = CursorType.DEFAULT;
        }

        bool cursorTypeChanging = (cursorType != this.cursorType);

        this.cursorType = cursorType;

        if (cursorTypeChanging) {
            InternalEventManager.Instance.RaiseOnCursorChanged();
        }

        var cursorConfiguration = getCursorTypeConfiguration(cursorType);
        if (cursorConfiguration != null) {
            Cursor.SetCursor(cursorConfiguration.texture, cursorConfiguration.hotspot, CursorMode.Auto);
        }
    }

    /// <summary>
    /// Linear search where the first match wins; null leaves the cursor texture unchanged.
    /// </summary>
    public CursorTypeConfiguration getCursorTypeConfiguration(CursorType cursorType)
    {
        foreach (var configuration in cursorTypeConfigurations) {
            if (configuration.cursorType == cursorType) {
                return configuration;
            }
        }

        return null;
    }
}
