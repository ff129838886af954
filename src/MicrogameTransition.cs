/*
 * Slides a registered group of UI elements vertically while fading them, as an entrance that
 * settles them on their registered positions and a leave that moves them away and fades them out.
 * Add methods store each element and its start position in parallel lists, tracking the lowest y
 * among sprites, texts and buttons. StartEntry or StartLeave sets the state and the first offset.
 * Unity's per-frame Update then times the phase and reapplies offset and alpha through
 * SetPositions, and on completion invokes the matching callback by name through reflection. Input
 * is allowed only in NORMAL.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

public class MicrogameTransition : MonoBehaviour {
		private List < Sprite > _sprites = new List < Sprite > ();
		/// <summary>
		/// Entry-only and exit-only sprites move only during their own phase, in addition to the
		/// shared _sprites list.
		/// </summary>
		private List < Sprite > _entryOnlySprites = new List < Sprite > ();
		private List < Sprite > _exitOnlySprites = new List < Sprite > ();
		private List < Text > _texts = new List < Text > ();
		private List < Button > _buttons = new List < Button > ();
		private List < PointInterpolate > _pointInterpolations = new List < PointInterpolate > ();
		private List < AnimatedSprite > _animatedSprites = new List < AnimatedSprite > ();
		/// <summary>
		/// Hidden-list sprites are made invisible when either phase starts and shown again only
		/// when an entry completes.
		/// </summary>
		private List < Sprite > _hiddenSpriteList = new List < Sprite > ();
		private List < Sprite2D > _hiddenSpriteList2D = new List < Sprite2D > ();
		/// <summary>
		/// Alpha-only sprites receive the phase alpha but are never moved.
		/// </summary>
		private List < Sprite > _alphaOnly = new List < Sprite > ();

		private float _traveledTime;
		private float ENTER_TIME = ConsVariable.MicrogameTransitionTime;
		private float LEAVE_TIME = ConsVariable.MicrogameTransitionTime;
		private float _startY;
		private float _startOffset;
		/// <summary>
		/// This starts at the float default of 0, so it changes only when a registered element lies
		/// below y 0.
		/// </summary>
		private float _lowestPoint; //moves up to around Y=0, but it doesn't have the correct scale. this is the lowest point that this thing has

		/***** OBJECT POSITIONS THAT ARE SAVED *****/
		private List < Vector2 > _spritesStart = new List < Vector2 > ();
		/// <summary>
		/// Each start list is index-aligned with its element list and filled in the same Add call.
		/// </summary>
		private List < Vector2 > _entryOnlySpritesStart = new List < Vector2 > ();
		private List < Vector2 > _exitOnlySpritesStart = new List < Vector2 > ();
		private List < Vector2 > _textsStart = new List < Vector2 > ();
		private List < Vector2 > _buttonsStart = new List < Vector2 > ();
		private List < Vector2 > _pointInterpolateStart = new List < Vector2 > ();
		private List < Vector2 > _animatedSpritesStart = new List < Vector2 > ();
		/// <summary>
		/// Holds one entry, the end offset of the phase: 0 for entry and 50 for leave.
		/// </summary>
		private List < float > _targets = new List < float > ();

		/***** CALLBACK STUFF *****/
		private string _callbackFunction = string.Empty;
		private object _parent;
		private object[] _parameters ;
		private bool _hasCallback;

		//entrance
		private string _callbackFunctionEntrance = string.Empty;
		private object _parentEntrance;
		private object[] _parametersEntrance ;
		
		/// <summary>
		/// StartEntry acts only from HIDDEN or LEAVE, and StartLeave only from NORMAL or ENTER.
		/// </summary>
		public TransitionState _state = TransitionState.HIDDEN;

		public void AddAlphaOnlyToWindow ( Sprite spr )
		{
				_alphaOnly.Add ( spr );
		}
		public void AddToHiddenSpriteList ( Sprite spr )
		{
				_hiddenSpriteList.Add ( spr );
		}
		public void AddToHiddenSpriteList ( Sprite2D spr )
		{
				_hiddenSpriteList2D.Add ( spr );
		}
		public void AddSpriteToWindow ( Sprite spr )
		{
				_sprites.Add ( spr );
				Vector2 sprY = spr.GetPosition ( true );
				_spritesStart.Add ( sprY );
				if ( sprY.y < _lowestPoint ) {
						_lowestPoint = sprY.y;
				}
		}
		public void AddEntryOnlySpriteToWindow ( Sprite spr )
		{
				_entryOnlySprites.Add ( spr );
				Vector2 sprY = spr.GetPosition ( true );
				_entryOnlySpritesStart.Add ( sprY );
				if ( sprY.y < _lowestPoint ) {
						_lowestPoint = sprY.y;
				}
		}

		public void AddExitOnlySpriteToWindow ( Sprite spr )
		{
				_exitOnlySprites.Add ( spr );
				Vector2 sprY = spr.GetPosition ( true );
				_exitOnlySpritesStart.Add ( sprY );
				if ( sprY.y < _lowestPoint ) {
						_lowestPoint = sprY.y;
				}
		}
		public void AddAnimatedSpriteToWindow ( AnimatedSprite aspr )
		{
				_animatedSprites.Add ( aspr );
				// Animated sprites are anchored by the bottom of their first frame and do not
				// count toward _lowestPoint.
				Vector2 aspY = aspr.GetSprite ( 0 ).GetBottomPosition ( true );
				_animatedSpritesStart.Add ( aspY );
		}
		public void AddTextToWindow ( Text txt )
		{
				_texts.Add ( txt );
				Vector2 txY = txt.GetPosition ();
				_textsStart.Add ( txY );
				if ( txY.y < _lowestPoint ) {
						_lowestPoint = txY.y;
				}
		}
		public void AddButtonToWindow ( Button btn )
		{
				_buttons.Add ( btn );
				Vector2 btY = btn.GetPosition ();
				_buttonsStart.Add ( btY );
				if ( btY.y < _lowestPoint ) {
						_lowestPoint = btY.y;
				}
		}
		public void AddPointInterpolate ( PointInterpolate pinterpolate )
		{
				_pointInterpolations.Add ( pinterpolate );
				// SetPositions moves interpolators by writing the offset into their _offset field
				// rather than positioning them.
				_pointInterpolateStart.Add ( pinterpolate.GetStart () );
		}
		
		//**************************************************************//
		/**** UPDATE POSITIONS BASED ON BASIC OFFSET ****/
		//**************************************************************//
		public void SetPositionEntryOnly ( float offsetX , float offsetY , float alpha )
		{
				for ( int i = 0; i < _entryOnlySprites.Count; i++ ) {
						_entryOnlySprites [ i ].SetPosition ( _entryOnlySpritesStart [ i ].x + offsetX , _entryOnlySpritesStart [ i ].y - offsetY , true , false );
						_entryOnlySprites [ i ].SetAlpha ( alpha );
				}
		}
		
		public void SetPositionExitOnly ( float offsetX , float offsetY , float alpha )
		{
				for ( int i = 0; i < _exitOnlySprites.Count; i++ ) {
						_exitOnlySprites [ i ].SetPosition ( _exitOnlySpritesStart [ i ].x + offsetX , _exitOnlySpritesStart [ i ].y - offsetY , true , false );
						_exitOnlySprites [ i ].SetAlpha ( alpha );
				}
		}
		
		/// <summary>
		/// Places every element at its start position shifted by offsetX, and by offsetY in y.
		/// Sprites, animated sprites and buttons subtract offsetY, while texts add it. Texts take
		/// no alpha and are shown only while alpha is above 0.5; buttons receive position only.
		/// </summary>
		public void SetPositions ( float offsetX , float offsetY , float alpha )
		{
				int i = 0;
				for ( i = 0; i < _sprites.Count; i++ ) {
						_sprites [ i ].SetPosition ( _spritesStart [ i ].x + offsetX , _spritesStart [ i ].y - offsetY , true , false );
						_sprites [ i ].SetAlpha ( alpha );
				}
				
				for ( i = 0; i < _pointInterpolations.Count; i++ ) {
						_pointInterpolations [ i ]._offset.x = offsetX;
						_pointInterpolations [ i ]._offset.y = offsetY;
				}

				for ( i = 0; i < _animatedSprites.Count; i++ ) {
						_animatedSprites [ i ].SetBottomPosition ( _animatedSpritesStart [ i ].x + offsetX , _animatedSpritesStart [ i ].y - offsetY , false );
						_animatedSprites [ i ].SetAlpha ( alpha );
				}
				
				for ( i = 0; i < _texts.Count; i++ ) {
						_texts [ i ].SetPosition ( _textsStart [ i ].x + offsetX , _textsStart [ i ].y + offsetY );
						_texts [ i ].SetVisible ( alpha > .5f );
				}
				
				for ( i = 0; i < _buttons.Count; i++ ) {
						_buttons [ i ].MoveSetPosition ( _buttonsStart [ i ].x + offsetX , _buttonsStart [ i ].y - offsetY , true );
				}
			
				for ( i = 0; i < _alphaOnly.Count; i++ ) {
						_alphaOnly [ i ].SetAlpha ( alpha );
				}
		}

		/// <summary>
		/// Each method called here returns early when _state already equals the phase it would
		/// start.
		/// </summary>
		public void Start ()
		{
				if ( _state == TransitionState.ENTER ) {
						StartEntry ();
				} else if ( _state == TransitionState.LEAVE ) {
						StartLeave ();
				}
		}
		//**************************************************************//
		/**** LERP THE POSITIONS IN AN UPWARD MOVEMENT ****/
		//**************************************************************//
		public void StartEntry ()
		{
				if ( _state == TransitionState.NORMAL || _state == TransitionState.ENTER ) {
						return;
				}
				
				PrepareForMovement ();
				// Example: with _lowestPoint at -30, elements are first placed with y reduced by
				// 80 at alpha 0. From the first Update the offset follows the formula based on
				// _startY, running from 50 toward 0.
				_startY = 50;
				_startOffset = _startY - _lowestPoint;
				_traveledTime = 0;
				_targets.Clear ();
				_targets.Add ( 0 );
				
				//hide hidden sprites
				foreach ( Sprite spr in _hiddenSpriteList ) {
						spr.SetVisible ( false );
				}
				foreach ( Sprite2D spr in _hiddenSpriteList2D ) {
						spr.SetVisible ( false );
				}
				SetPositions ( 0 , _startOffset , 0 );
				SetPositionEntryOnly ( 0 , _startOffset , 0 );
				_state = TransitionState.ENTER;
		}
		public bool StartLeave ()
		{
				// Returns false so callers can tell that no leave was started.
				if ( _state == TransitionState.HIDDEN || _state == TransitionState.LEAVE ) {
						return false;
				}
				
				PrepareForMovement ();
				
				_startY = _lowestPoint;
				_startOffset = 0;
				_traveledTime = 0;
				_targets.Clear ();
				_targets.Add ( 50 );
				
				//hide hidden sprites
				foreach ( Sprite spr in _hiddenSpriteList ) {
						spr.SetVisible ( false );
				}
				foreach ( Sprite2D spr in _hiddenSpriteList2D ) {
						spr.SetVisible ( false );
				}

				// Buttons are hidden for the whole leave, since SetPositions moves them but never
				// fades them.
				foreach ( Button btn in _buttons ) {
						btn.SetVisible ( false );
				}
				
				_state = TransitionState.LEAVE;
				return true;
		}
		public void PrepareForMovement ()
		{
				for(int i = 0; i < _buttons.Count; i++){
					_buttons[i].StopIScale();
						//stop these from pulsing or anything, they don't transitions nicely like that...
				}
		}
		
	//**************************************************************//
	//********  DO THE UPDATE ***********//
	//**************************************************************//
	void Update () {
			// Elapsed time t over the phase length T drives both offset and alpha. Entry: offset =
			// 50 * (1 - t/T) and alpha = t/T, so halfway gives 25 and 0.5. Leave: offset = 50 *
			// t/T and alpha = 1 - t/T, so halfway also gives 25 and 0.5.
			float cury = _startOffset;
			if ( _state == TransitionState.ENTER ) {
					_traveledTime = _traveledTime + Time.deltaTime;
					if ( _traveledTime < ENTER_TIME ) {
							cury = ( ( _startY - _targets [ 0 ] ) ) * ( 1 - ( _traveledTime / ENTER_TIME ) ) + _targets [ 0 ];
					} else {
							// The offset is snapped to 0 so elements land exactly on their start
							// positions.
							cury = 0;
							_state = TransitionState.NORMAL;
							//show hidden sprites
							foreach ( Sprite spr in _hiddenSpriteList ) {
									spr.SetVisible ( true );
							}
							foreach ( Sprite2D spr in _hiddenSpriteList2D ) {
									spr.SetVisible ( true );
							}
							// This runs before this frame's final SetPositions. If the callback
							// calls StartLeave, the LEAVE block below runs in the same frame with
							// a freshly reset timer.
							InvokeCallbackEntrance ();
					}
					SetPositions ( 0 , cury , _traveledTime / ENTER_TIME );
					SetPositionEntryOnly ( 0 , cury , _traveledTime / ENTER_TIME );
			}
			if ( _state == TransitionState.LEAVE ) {
					_traveledTime = _traveledTime + Time.deltaTime;
					if ( _traveledTime < LEAVE_TIME ) {
							cury = _targets [ 0 ] * _traveledTime / LEAVE_TIME;
					} else {
							// The leave ends at offset 50 in HIDDEN, and hidden-list sprites stay
							// invisible.
							cury = _targets [ 0 ];
							_state = TransitionState.HIDDEN;
							InvokeCallback ();
					}
					// Only this phase moves exit-only sprites; entry-only sprites keep their last
					// entry placement.
					SetPositionExitOnly ( 0 , cury , 1 - _traveledTime / LEAVE_TIME );
					SetPositions ( 0 , cury , 1 - _traveledTime / LEAVE_TIME );
			}
	}
		//**************************************************************//
		/**** CALLBACK STUFF ****/
		//**************************************************************//
		public void SetCallbackOnLeave ( string cback , object parent , object[] param = null )
		{
				_callbackFunction = cback;
				_parent = parent;
				_parameters = param;
				_hasCallback = true;
		}
		public void SetCallbackOnEntrance ( string cback , object parent , object[] param = null )
		{
				_callbackFunctionEntrance = cback;
				_parentEntrance = parent;
				_parametersEntrance = param;
				// Entrance and leave share this one flag, so setting either callback turns it on.
				_hasCallback = true;
		}
		public void RemoveCallbackOnEntrance ()
		{
				_callbackFunctionEntrance = string.Empty;
				_parentEntrance = null;
				// The names start as string.Empty and are reset to it, so this stays true unless
				// null was passed in. The null parent is what stops the invoke.
				_hasCallback = ( _callbackFunction == null ? false : true );
		}
		public void RemoveCallbackOnExit ()
		{
				_callbackFunction = string.Empty;
				_parent = null;
				_hasCallback = ( _callbackFunctionEntrance == null ? false : true );
		}
		public void InvokeCallback ()
		{
				// A name with no public method logs a warning here, while the entrance version
				// skips silently.
				if ( !_hasCallback || _parent == null) {
						return;
				}
				var cback = _parent.GetType().GetMethod ( _callbackFunction );
				if ( cback != null ) {
						cback.Invoke ( _parent , _parameters );
				}
				else
				{
						Debug.LogWarning("ERROR: NULL METHOD IN CALLBACK"); 
				}
		}
		public void InvokeCallbackEntrance ()
		{
				if ( !_hasCallback || _parentEntrance == null) {
						return;
				}
				var cback = _parentEntrance.GetType().GetMethod ( _callbackFunctionEntrance );
				if ( cback != null ) {
						cback.Invoke ( _parentEntrance , _parametersEntrance );
				}
		}
		//**************************************************************//
		//***** DELETE AND CHANGE ******//
		//**************************************************************//
		public void RemoveFromSprites ( Sprite spr )
		{
				// spr must be registered: IndexOf returns -1 otherwise and RemoveAt throws. Both
				// lists drop the same index so they stay aligned.
				int i = _sprites.IndexOf ( spr );
				_sprites.RemoveAt ( i );
				_spritesStart.RemoveAt ( i );
		}
		public void ChangeSpriteTexture ( string file , int index )
		{
				// Out-of-range indices are ignored, and the texture is fetched by file name from
				// the shared texture manager.
				if ( index >= 0 && index < _sprites.Count ) {
						_sprites [ index ].ChangeTexture ( Singleton.GetInstance()._textureManager.GetTexture ( file ) );
				}
		}
		public void SetSpriteVisibility ( int index , bool val )
		{
				if ( index >= 0 && index < _sprites.Count ) {
						_sprites [ index ].SetVisible ( val );
				}
		}
		//**************************************************************//
		public bool AllowInput ()
		{
				return ( _state == TransitionState.NORMAL );
		}
		public void Destroy ()
		{
				// Clears the callback targets and the sprite, button, animated sprite and
				// interpolator lists.
				_parent = null;
				_parameters = null;
				_parentEntrance = null;
				_parametersEntrance = null;
				_sprites.Clear();
				_buttons.Clear();
				_animatedSprites.Clear();
				_pointInterpolations.Clear();
		}
}
