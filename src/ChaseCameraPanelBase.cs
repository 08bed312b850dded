/*
 * Adds a widget list to camera panels: each widget is reloaded on enable, and Update refreshes the
 * active widgets at most once per uiUpdateRate seconds.
 */
using UnityEngine;

public abstract class ChaseCameraPanelBase : CameraPanelBase, ILoadingEvents {
	public ChaseCameraWidgetBase[] widgets;

	public float uiLastUpdateTime { get; private set; }

    protected ChaseCameraPanelBase(CameraPanelType panelType) : base(panelType) {
    }

    public void OnLoaded() {
    	// Anchors the panel to the world camera's normalised viewport, so a camera rect from (0,
    	// 0.5) to (1, 1) fills the top half of the canvas.
    	Rect worldCameraRect = this.parentCameraUI.chaseCamera.chaseCameraWorld.worldCamera.rect;
		rectTransform.anchorMax = worldCameraRect.max;
		rectTransform.anchorMin = worldCameraRect.min;
        rectTransform.offsetMin = rectTransform.offsetMax = Vector2.zero;
    }

    public override void OnEnable() {
		base.OnEnable();
		if(this.widgets != null) {
			for(int i = 0; i < this.widgets.Length; ++i) {
				this.widgets[i].reloadUI(false);
			}
		}
    }

    public void OnUnload() {
    }

    public virtual void Update() {
    	if(Time.time - this.uiLastUpdateTime < TrailsSettings.chaseCameraUI.uiUpdateRate) {
    		return;
    	}

    	if(rectTransform) {
			// Offsets are forced back to zero so the panel covers exactly the camera's anchored
			// area.
			if(rectTransform.offsetMax != Vector2.zero || rectTransform.offsetMin != Vector2.zero) {
		       rectTransform.offsetMin = rectTransform.offsetMax = Vector2.zero;
			}
        }
    	
		if(this.widgets != null) {
			for(int i = 0; i < this.widgets.Length; ++i) {
				if(!this.widgets[i].gameObject.activeSelf) {
					continue;
				}

				this.widgets[i].updateUI();
			}
		}

		// Set after updating, so subclasses that call this last share the same throttle window.
		this.uiLastUpdateTime = Time.time;
	}
}
