/*
 * Pans a map camera, either by a single-finger drag reported by TouchScript or by a DOTween move
 * to a named map element, and keeps the view inside the background bounds. Both paths write
 * transform.position through ClampToMapBounds. While a move tween is running, drags are ignored
 * and LateUpdate skips clamping; the tween clears its own field on completion to hand control
 * back. Touch subscription follows OnEnable and OnDisable, and Awake must run first so mapCamera
 * is set before any clamping.
 */
using System.Collections.Generic;
using DG.Tweening;
using TouchScript;
using TouchScript.Layers;
using UnityEngine;
using FendaDex;
using Valroren.CityBuilding;
using Valroren.CityBuilding.ScreenFlow;

[RequireComponent(typeof(Camera))]
public class CameraMapController : MonoBehaviour
{
    private const float DEFAULT_MOVEMENT_DURATION = 0.5f;

    /// <summary>
    /// Easing applied to every tween that MoveCameraToElementPosition starts.
    /// </summary>
    public Ease MovementEase = Ease.OutQuad;

    private Camera mapCamera;
    private TouchLayer touchScriptLayer;
    private ITouchManager touchManager;
    /// <summary>
    /// Non-null only while a move tween is running; CanDrag and LateUpdate read it to stay out of
    /// the tween's way.
    /// </summary>
    private Tween movementTween;
    private bool isDragEnabled = true;

    public void MoveCameraToElementPosition(string objId)
    {
        MoveCameraToElementPosition(objId, DEFAULT_MOVEMENT_DURATION);
    }

    /// <summary>
    /// Looks up the element's position, keeps the camera's own z, clamps the target before moving
    /// so the tween ends inside the bounds, and replaces any running tween. A duration of zero or
    /// less jumps at once without creating a tween. A missing view or an unknown id only logs an
    /// error and leaves the camera where it is.
    /// </summary>
    public void MoveCameraToElementPosition(string objId, float duration)
    {
        MapElementsStateView mapElementsStateView = Map.MapElementsStateView;
        if (mapElementsStateView == null)
        {
            FenleLix.LogError("CameraMapController: MapElementsStateView is null");
            return;
        }

        Vector3 elementPosition;
        try
        {
            // An unknown id comes back from this lookup as KeyNotFoundException, which the catch
            // below turns into a logged error.
            elementPosition = mapElementsStateView.GetMapElementTransform(objId);
        }
        catch (KeyNotFoundException)
        {
            FenleLix.LogError(string.Format("CameraMapController: Map element {0} is not instantiated", objId));
            return;
        }

        Vector3 targetPosition = ClampToMapBounds(new Vector3(elementPosition.x, elementPosition.y, transform.position.z));

        // Kill any earlier tween first so two tweens never drive the position at once.
        StopMovement();
        if (duration <= 0f)
        {
            transform.position = targetPosition;
            return;
        }

        movementTween = transform.DOMove(targetPosition, duration);
        movementTween.SetEase(MovementEase);
        // Clearing the field on completion re-enables dragging and LateUpdate clamping.
        movementTween.OnComplete(() =>
        {
            movementTween = null;
        });
        movementTween.Play();
    }

    /// <summary>
    /// Fetches the TouchLayer lazily if none was cached; with no layer on the object the call does
    /// nothing.
    /// </summary>
    public void SetTouchScriptLayerEnabled(bool enabled)
    {
        if (touchScriptLayer == null)
        {
            touchScriptLayer = GetComponent<TouchLayer>();
        }

        if (touchScriptLayer != null)
        {
            touchScriptLayer.enabled = enabled;
        }
    }

    public void SetDragEnabled(bool enabled)
    {
        isDragEnabled = enabled;
    }

    /// <summary>
    /// Dragging needs the flag on, no move tween running, and either no TouchLayer or an enabled
    /// one.
    /// </summary>
    private bool CanDrag()
    {
        if (!isDragEnabled || movementTween != null)
        {
            return false;
        }

        return touchScriptLayer == null || touchScriptLayer.enabled;
    }

    /// <summary>
    /// Only single-touch moves pan the map; with two or more touches the event is ignored. The
    /// camera moves by the world-space distance the finger travelled, negated, so the map appears
    /// to follow the finger: a finger moving right by 1 world unit gives delta.x = -1. z is zeroed
    /// so panning never changes the camera depth.
    /// </summary>
    private void HandleTouchesMoved(object sender, TouchEventArgs touchEventArgs)
    {
        if (!CanDrag() || touchEventArgs.Touches.Count != 1)
        {
            return;
        }

        TouchPoint touch = touchEventArgs.Touches[0];
        Vector3 previousPosition = mapCamera.ScreenToWorldPoint(touch.PreviousPosition);
        Vector3 currentPosition = mapCamera.ScreenToWorldPoint(touch.Position);
        Vector3 delta = previousPosition - currentPosition;
        delta.z = 0f;

        transform.position = ClampToMapBounds(transform.position + delta);
    }

    /// <summary>
    /// Shrinks the background bounds by half the visible area so no point outside the bounds is
    /// shown. Example: bounds x from -10 to 10, orthographicSize 5 and aspect 1.6 give halfWidth 8,
    /// so x is limited to [-2, 2] and 5 becomes 2. Without a BGManager or its Bound, the position
    /// passes through unchanged.
    /// </summary>
    private Vector3 ClampToMapBounds(Vector3 position)
    {
        BGManager bgManager = Map.BgManager;
        if (bgManager == null || bgManager.Bound == null)
        {
            return position;
        }

        Bounds bounds = bgManager.GetBGBounds();
        float halfHeight = mapCamera.orthographicSize;
        float halfWidth = halfHeight * mapCamera.aspect;

        position.x = ClampAxis(position.x, bounds.min.x + halfWidth, bounds.max.x - halfWidth, bounds.center.x);
        position.y = ClampAxis(position.y, bounds.min.y + halfHeight, bounds.max.y - halfHeight, bounds.center.y);

        return position;
    }

    /// <summary>
    /// When the view is wider than the map on this axis, min exceeds max and the camera centres on
    /// the map instead: bounds -5..5 with halfWidth 8 give min 3 and max -3, so the result is 0.
    /// </summary>
    private float ClampAxis(float value, float min, float max, float center)
    {
        if (min > max)
        {
            return center;
        }

        return Mathf.Clamp(value, min, max);
    }

    private void StopMovement()
    {
        if (movementTween != null)
        {
            movementTween.Kill();
            movementTween = null;
        }
    }

    #region MonoBehaviour

    private void Awake()
    {
        mapCamera = GetComponent<Camera>();
        touchScriptLayer = GetComponent<TouchLayer>();
    }

    private void OnEnable()
    {
        touchManager = TouchManager.Instance;
        if (touchManager != null)
        {
            touchManager.TouchesMoved += HandleTouchesMoved;
        }
    }

    /// <summary>
    /// Killing the tween here means a disabled camera never resumes a half-finished move. The
    /// stored manager is used so the handler is removed from the same instance it was added to.
    /// </summary>
    private void OnDisable()
    {
        StopMovement();

        if (touchManager != null)
        {
            touchManager.TouchesMoved -= HandleTouchesMoved;
            touchManager = null;
        }
    }

    /// <summary>
    /// Re-clamps every frame so any change to the position or view size is pulled back inside the
    /// bounds. This is skipped during a tween, whose target was clamped in advance.
    /// </summary>
    private void LateUpdate()
    {
        if (movementTween == null)
        {
            transform.position = ClampToMapBounds(transform.position);
        }
    }

    #endregion
}
