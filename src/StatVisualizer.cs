/*
 * Base for stat overlay visualizers. Start turns on the stats image effect, puts a legend under
 * the UI menu, calls the subclass's initialize and starts its update coroutine; OnDestroy undoes
 * these steps and calls onDestroy. A static counter shared by all instances switches antialiasing
 * to FXAA when the first visualizer starts and restores the settings state when the last one goes.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Threading;
using Parkitect.UI;
using UnityEngine.Rendering.PostProcessing;

public abstract class StatVisualizer : MonoBehaviour {
	private static int activeVisualizers;

	[System.NonSerialized] public Material material;
	[System.NonSerialized] public Material materialInstanced;
	protected bool recursive = false;

	protected string visualizerTag;
	protected Legend legend = null;

	public void Start() {
		// Increment returns the new count, so 1 means this is the only active visualizer.
		if (Interlocked.Increment(ref activeVisualizers) == 1) {
			Camera.main.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>()
				.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
		}

		Camera.main.GetComponent<StatsViewImageEffect>().enable();

		this.legend = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.legendGO);
		this.legend.transform.SetParent(UIMenuController.Instance.rectTransform, false);

		// The tag is fetched before initialize so subclasses can use it there.
		this.visualizerTag = getVisualizerTag();
		
		initialize();
		StartCoroutine(update());

		InternalEventManager.Instance.RaiseOnStatVisualizerChanged(this, true);
	}

	void OnDestroy() {
		// While the game is quitting, all teardown is skipped, including the counter decrement.
		if (GameController.Instance.isQuittingGame) {
		    return;
        }
		
		if (Interlocked.Decrement(ref activeVisualizers) == 0) {
			Settings.Instance.setAntiAliasingState();
		}

		Camera.main.GetComponent<StatsViewImageEffect>().disable();

		Destroy(legend.gameObject);
		this.onDestroy();

		InternalEventManager.Instance.RaiseOnStatVisualizerChanged(this, false);
	}

	protected abstract void onDestroy();
	protected abstract void initialize();
	public abstract IEnumerator update();

	protected virtual string getVisualizerTag() {
		// Defaults to the runtime class name.
		return this.GetType().Name;
	}

	public virtual void Kill() {
		Destroy(gameObject);
	}
}
