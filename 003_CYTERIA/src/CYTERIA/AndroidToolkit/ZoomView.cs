/*
 * Pans and pinch-zooms its children by placing them in one inner frame and animating that frame's
 * translation and scale. Each touch goes first to the children, then to a scale detector and a
 * gesture detector, whose nested listener subclasses raise events handled here. Single-finger
 * drags arrive through OnTouchEvent and handleTouch. Zoom and pan changes end in
 * updateScaleFactor, which clamps the scale, derives a translation from a stored anchor and focus
 * point, and keeps the content edges inside the view. The anchor must be refreshed by updateDelta
 * or setCenter before a new gesture starts, or the content jumps.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Graphics;
using Android.Runtime;

namespace CYTERIA.AndroidToolkit
{
	public class ZoomView : FrameLayout{
		
		#region draw management
		
		private class GestureListener : GestureDetector.SimpleOnGestureListener
		{
			public class MotionEventArgs : EventArgs{
				public MotionEvent Event { get; set; }
			}
			public event EventHandler<MotionEventArgs> DoubleTap;
			public event EventHandler<MotionEventArgs> SingleTap;
			
			/// <summary>
			/// Returning true reports the down event as handled, so DispatchTouchEvent returns true
			/// and this view keeps receiving the rest of the gesture.
			/// </summary>
			public override bool OnDown (MotionEvent e)
			{
				return true;
			}
			
			public override bool OnDoubleTap (MotionEvent e)
			{
				if(DoubleTap != null){
					DoubleTap(this, new MotionEventArgs{Event = e});
				}
				return true;
			}
		}
		
		private class internalScaleGestureDetector : ScaleGestureDetector.SimpleOnScaleGestureListener{
			
			public class ScaleGestureEventArgs : EventArgs{
				public ScaleGestureDetector Detector { get; set; }
			}
			
			public event EventHandler<ScaleGestureEventArgs> ScaleBegin;
			public event EventHandler<ScaleGestureEventArgs> Scale;
			public event EventHandler<ScaleGestureEventArgs> ScaleEnd;
			
			/// <summary>
			/// Returning true while a handler is attached lets the detector go on with the pinch.
			/// </summary>
			public override bool OnScaleBegin (ScaleGestureDetector detector)
			{
				if(ScaleBegin != null){
					ScaleBegin(this, new ScaleGestureEventArgs{Detector = detector});
	                return true;
				}
	            return base.OnScaleBegin (detector);
			}
			/// <summary>
			/// Returning true here makes the detector measure each later ScaleFactor against this
			/// event, so the values are per-step ratios and not a ratio from the pinch start.
			/// </summary>
			public override bool OnScale (ScaleGestureDetector detector)
			{
				if(Scale != null){
					Scale(this, new ScaleGestureEventArgs{Detector = detector});
	                return true;
				}
	            return base.OnScale (detector);
			}
			
			public override void OnScaleEnd (ScaleGestureDetector detector)
			{
				if(ScaleEnd != null){
					ScaleEnd(this, new ScaleGestureEventArgs{Detector = detector});
				}
			}
		}
		
		private ScaleGestureDetector _ScaleDetector;
		private GestureDetector _gestureDetector;
		/// <summary>
		/// This is the only direct child; every added view goes into it, so one transform moves and
		/// scales all content together.
		/// </summary>
		private FrameLayout _scalingSurface;
		
		public ZoomView (Context ctx) : base(ctx)
		{
			MinScaleFactor = 1.0f;
			MaxScaleFactor = 10.0f;
			ZoomOnDoubleTap = true;
			ScaleFactor = 1.0f;
			
			var gestureListener = new GestureListener();
			_gestureDetector = new GestureDetector(ctx, gestureListener);
			var scaleListener = new internalScaleGestureDetector();
			_ScaleDetector = new ScaleGestureDetector(ctx, scaleListener);
			
			scaleListener.ScaleBegin += HandleScaleBegin;
			scaleListener.Scale += HandleScale;
			scaleListener.ScaleEnd += HandleScaleEnd;
			
			#region perform zoom on double tap, if zoomOnDoubleTap is set
			gestureListener.DoubleTap += HandleDoubleTap;
			#endregion
			
			_scalingSurface = new FrameLayout(ctx);
			// Calls base.AddView because the overridden AddView would forward the surface into
			// itself.
			base.AddView(_scalingSurface, new LayoutParams(LayoutParams.FillParent, LayoutParams.FillParent));
		}
		
		#region add any view to _scalingSurface instead of ZoomView-view
		public override void AddView (View child)
		{
			_scalingSurface.AddView(child);
		}
		public override void AddView (View child, int index)
		{
			_scalingSurface.AddView(child, index);
		}
		public override void AddView (View child, ViewGroup.LayoutParams @params)
		{
			_scalingSurface.AddView(child, @params);
		}
		#endregion
		
		
		/// <summary>
		/// At scale 1 or below, centers the tapped point and zooms to a third of MaxScaleFactor (10
		/// gives about 3.33). Otherwise it returns to scale 1 around the last focus.
		/// </summary>
		void HandleDoubleTap (object sender, GestureListener.MotionEventArgs e)
		{
			if(ZoomOnDoubleTap){
				if(ScaleFactor <= 1){
					SetFocus(e.Event.GetX(), e.Event.GetY(),
					         MaxScaleFactor/3.0f,
					         true);
				}else{
					SetScaleFactor(1, true);
				}
			}
		}
		#endregion draw management
		
		#region public helper methods (css-ish)
		
		public void SetFocus(float x, float y, bool animated)
		{
			SetFocus(x, y, ScaleFactor, animated);
		}
		
		/// <summary>
		/// setCenter stores the negated offset of the point from the view centre, and the focus
		/// passed is the centre itself, so the translation becomes -offset*scale. For width 1000, x
		/// 700 and scale 3, the offset is 200 and the translation is -600, which puts that point at
		/// the centre.
		/// </summary>
		public void SetFocus(float x, float y, float scale, bool animated)
		{
			setCenter (x, y);
			updateScaleFactor (scale, halfWidth (), halfHeight (), animated);
		}
		
		public void SetScaleFactor(float scale, bool animated)
		{
			updateScaleFactor(scale, _lastFocusX, _lastFocusY, animated);
		}
		
		public void ForceRedraw(bool animated)
		{
			updateScaleFactor(ScaleFactor, _lastFocusX, _lastFocusY, animated);
		}
		
		public void FocusRect(RectF rect, bool animated)
		{
			// The scale comes from the widths only: a rect 250 wide in a 1000-wide view gives 4
			// before clamping. The rect height is not used.
			SetFocus(rect.CenterX(), rect.CenterY(), Width / rect.Width(), animated);
		}
		public void FocusRect(float x, float y, float width, float height, bool animated)
		{
			FocusRect(new RectF (x, y, x + width, y + height), animated);
		}
		
		#endregion
		
		#region misc helper methods
		
		private float halfWidth(){ return Width/2.0f;  }
		private float halfWidthScaled() { return (halfWidth () * ScaleFactor); }
		private float halfHeight(){ return Height/2.0f;  }
		
		private float halfHeightScaled() { return (halfHeight () * ScaleFactor); }
		
		
		/// <summary>
		/// Turns a surface translation into the content x shown at the left edge, assuming the
		/// surface scales about its centre (the default pivot). With scale 2, half width 500 and
		/// translation 0, the edge shows 250. The revert functions are the exact inverse.
		/// </summary>
		private float transformXtoScreen(float x) { return (-(x - halfWidthScaled()) - halfWidth())/ScaleFactor; }
		private float revertXtoScale(float x) { return -(x*ScaleFactor + halfWidth()) + halfWidthScaled(); }
		private float transformYtoScreen(float y) { return (-(y - halfHeightScaled()) - halfHeight())/ScaleFactor; }
		private float revertYtoScale(float y) { return -(y*ScaleFactor + halfHeight()) + halfHeightScaled(); }
		
		/// <summary>
		/// Gets the focused rectangle, which defines the visible part of the underlying content.
		/// </summary>
		/// <value>
		/// The focused rectangle.
		/// </value>
		public RectF FocusedRect
		{
			get{
				// The visible area in content coordinates; its size shrinks as 1/ScaleFactor.
				var rect = new RectF(ContentOffsetX, ContentOffsetY, ContentOffsetX + Width/ScaleFactor, ContentOffsetY + Height/ScaleFactor);
				return rect;
			}
		}
		
		private bool _ZoomOnDoubleTap;
		/// <summary>
		/// Gets or sets a value indicating whether the content should be zoomed on
		/// double tap.
		/// </summary>
		/// <value>
		/// <c>true</c> if zoom on double tap; otherwise, <c>false</c>.
		/// </value>
		public bool ZoomOnDoubleTap{ 
			get{ return _ZoomOnDoubleTap; }
			set{ _ZoomOnDoubleTap = value; }
		}
		
		/// <summary>
		/// Gets the content offset x.
		/// </summary>
		/// <value>
		/// The content offset x.
		/// </value>
		public float ContentOffsetX { get{ return transformXtoScreen(_lastPosX); } }
		/// <summary>
		/// Gets the content offset y.
		/// </summary>
		/// <value>
		/// The content offset y.
		/// </value>
		public float ContentOffsetY { get{ return transformYtoScreen(_lastPosY); } }
		
		/// <summary>
		/// Content-space anchor: the focus offset from the centre divided by the scale, combined
		/// with the translation.
		/// </summary>
		private float _lastDeltaX = 0;
		private float _lastDeltaY = 0;
		
		/// <summary>
		/// Current surface translation, read by ContentOffsetX/Y.
		/// </summary>
		private float _lastPosX = 0;
		private float _lastPosY = 0;
		
		/// <summary>
		/// Last focus used, reused by SetScaleFactor and ForceRedraw.
		/// </summary>
		private float _lastFocusX = 0;
		private float _lastFocusY = 0;
		
		/// <summary>
		/// Anchors the content point under (x, y) so that later calls keep it under the focus. With
		/// scale 2, translation 0 and x 700 in width 1000, delta is -100. At scale 3 the
		/// translation becomes -300+200 = -100, which still maps that point to 700.
		/// </summary>
		private void updateDelta(float x, float y){
			float distX = x - Width/2;
			float distY = y - Height/2;
			_lastDeltaX = (-distX + _lastPosX)/ScaleFactor;
			_lastDeltaY = (-distY + _lastPosY)/ScaleFactor;
		}
		
		/// <summary>
		/// Ignores the current translation and scale, so it only fits a focus at the view centre,
		/// as SetFocus uses it.
		/// </summary>
		private void setCenter(float x, float y){
			float distX = x - Width/2;
			float distY = y - Height/2;
			_lastDeltaX = -distX;
			_lastDeltaY = -distY;
		}
		
		#endregion
		
		#region Gesture Detection Handlers
		
		void HandleScaleBegin (object sender, internalScaleGestureDetector.ScaleGestureEventArgs e)
		{
			updateDelta(e.Detector.FocusX, e.Detector.FocusY);
		}
		bool wasScaling = false;
		bool resumedFromScaling = false;
		
		void HandleScale (object sender, internalScaleGestureDetector.ScaleGestureEventArgs e)
		{
			var currentScaling = e.Detector.ScaleFactor;
			Console.WriteLine(currentScaling);
			// Multiplying the per-step ratio accumulates the zoom across the pinch.
			updateScaleFactor(ScaleFactor*currentScaling, e.Detector.FocusX, e.Detector.FocusY);
		}
		
		void HandleScaleEnd (object sender, internalScaleGestureDetector.ScaleGestureEventArgs e)
		{
		}
		
		/// <summary>
		/// The children's result is ignored. The scale detector sees every event, even ones a child
		/// consumes, and the gesture detector's answer is returned.
		/// </summary>
		public override bool DispatchTouchEvent (MotionEvent e)
		{
			
			base.DispatchTouchEvent (e);
			_ScaleDetector.OnTouchEvent (e);
			var result = _gestureDetector.OnTouchEvent (e);
			return result;
		}
		
		#endregion Gesture Detection Handlers
		
		#region Handling Touch
		
		/// <summary>
		/// Set to -1 after Up or Cancel. FindPointerIndex then gives -1, so later moves are ignored
		/// until the next Down.
		/// </summary>
		private int activePointerID;
		
		public float ScaleFactor{ get; protected set; }
		public float MinScaleFactor { get; set; }
		public float MaxScaleFactor { get; set; }
		
		/// <summary>
		/// Clamps the scale to Min/Max first, then computes the translation from it. The offset
		/// clamps below keep the visible window within 0..Width-Width/scale; at scale 2 and width
		/// 1000 that is 0..500, and at scale 1 both force translation 0.
		/// </summary>
		protected void updateScaleFactor(float scale, float focusX, float focusY, bool animated = false)
		{
			
			_lastFocusX = focusX;
			_lastFocusY = focusY;
			
			var oldFactor = ScaleFactor;
			
			ScaleFactor = scale;
			
			if(ScaleFactor < MinScaleFactor){
				ScaleFactor = MinScaleFactor;
			}
			if(ScaleFactor > MaxScaleFactor){
				ScaleFactor = MaxScaleFactor;
			}
			
			var newPosX = _lastDeltaX*ScaleFactor + (focusX - Width/2);
			var newPosY = _lastDeltaY*ScaleFactor + (focusY - Height/2);
			
			var newOffsetX = transformXtoScreen(newPosX);
			var newOffsetY = transformYtoScreen(newPosY);
			
			if(newOffsetX < 0){
				newPosX = revertXtoScale(0);
			}
			if(newOffsetY < 0){
				newPosY = revertYtoScale(0);
			}
			
			if(newOffsetX + Width/ScaleFactor > Width){
				newPosX = revertXtoScale(Width - Width/ScaleFactor);
			}
			if(newOffsetY + Height/ScaleFactor > Height){
				newPosY = revertYtoScale(Height - Height/ScaleFactor);
			}
			
			_lastPosX = newPosX;
			_lastPosY = newPosY;
			
			// A duration of 0 applies the values at once; 400 ms is used for programmatic animated
			// changes.
			_scalingSurface.Animate().SetDuration(animated?400:0).TranslationX(newPosX).TranslationY(newPosY).ScaleX(ScaleFactor).ScaleY(ScaleFactor);
		}
		
		/// <summary>
		/// On Move the scale stays the same and the new finger position becomes the focus, so the
		/// translation follows the finger one to one. When the active pointer lifts, the other of
		/// the first two pointers takes over and is re-anchored so the content does not jump.
		/// </summary>
		protected void handleTouch (MotionEvent e)
		{
			switch (e.ActionMasked) {
			case MotionEventActions.Down:
				var index = e.ActionIndex;
				if(index != -1){
					var x = e.GetX(index);
					var y = e.GetY(index);
					updateDelta(x, y);
					activePointerID = e.GetPointerId(index);
					break;
	            }
				break;
			case MotionEventActions.Move:
				var _index = e.FindPointerIndex(activePointerID);
				if(_index != -1){
					
					var x = e.GetX(_index);
					var y = e.GetY(_index);
					if(resumedFromScaling){
						updateDelta(x, y);
					}
					updateScaleFactor(ScaleFactor, x, y);
				}
				break;
			case MotionEventActions.Up:
			case MotionEventActions.Cancel:
				activePointerID = -1;
				break;
			case MotionEventActions.PointerUp:
				var pi = e.ActionIndex;
				var pid = e.GetPointerId(pi);
				
				if(pid == activePointerID)
				{
					var nI = pi == 0 ? 1 : 0;
					var x = e.GetX(nI);
					var y = e.GetY(nI);
					updateDelta(x, y);
					activePointerID = e.GetPointerId(nI);
	            }
				break;
			}
		}
		
		public override bool OnTouchEvent (MotionEvent e)
		{
			// Drag handling is skipped while a pinch is in progress, except for PointerUp, which
			// must still hand off the active pointer. The first event handled after a pinch
			// re-anchors through resumedFromScaling.
			if(!_ScaleDetector.IsInProgress || (e.ActionMasked == MotionEventActions.PointerUp)){
				if(wasScaling){
					resumedFromScaling = true;
				}
				handleTouch (e);
				resumedFromScaling = false;
				wasScaling = false;
			}
			if(_ScaleDetector.IsInProgress){
				wasScaling = true;
			}
			return base.OnTouchEvent (e);
		}
		
		#endregion
		
	}
}
