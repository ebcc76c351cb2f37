/*
 * Shows one placemat character driven by a view model: once the view model supplies a type id, it
 * loads that character's animation asynchronously, parents it here, pops it in, and then mirrors
 * view-model properties such as walking, direction, colour, pick-up and decoration requests onto
 * the animation controller. Pointer input is split into a short tap, which shows a store button
 * for the single statically selected view, and a drag, which moves the rect transform under the
 * pointer and writes the new local position back to the view model. The store button plays a
 * jump-and-shrink sequence toward a collection tab and flags the view model when it finishes. The
 * request button pays out a fulfilled decoration request. RefreshView applies every property at
 * once and RefreshProperty applies one key, while drag and tap stay ignored until loading sets
 * m_isAnimLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using DG.Tweening;
using Sony;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The five handler interfaces route Unity event-system drag and pointer callbacks for this
	/// object to the methods in the dragging and pointer click regions.
	/// </summary>
	public class PlacematNpcView : BaseView<IPlacematNpcViewModel>, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private SmurfDatabase 		m_mivilinDatabase;
		[SerializeField] private Transform 			m_npcAnimParentTransform;

		[SerializeField] private RectTransform 		m_blobShadow;

		[SerializeField] private Button 			m_storeButton;
		[SerializeField] private Button 			m_requestButton;
		[SerializeField] private GameObject 		m_fulfilledImage;
		[SerializeField] private Transform 			m_requestGraphicContainer;
		/// <summary>
		/// Tint applied by UpdateColor while the view model is not blocked from dropping;
		/// m_cantPlaceColor is used when it is.
		/// </summary>
		[SerializeField] private Color 				m_originalColor = Color.white;

		[SerializeField] private AudioClip 			m_npcPickedUpClip;
		[SerializeField] private AudioClip 			m_npcStoredAudioClip;
		[SerializeField] private Color 				m_cantPlaceColor;

		[SerializeField] private GameObject 		m_landingSplashEffectObject;

		/// <summary>
		/// World-space height added above the art root's position when the store button is placed
		/// after loading.
		/// </summary>
		[SerializeField] private float 				m_storeButtonYOffset = 2.5f;

		/// <summary>
		/// Only the x component is kept; it becomes the uniform target scale each time the store
		/// button pops in.
		/// </summary>
		private float 							m_originalStoreButtonScale;
		/// <summary>
		/// Target that Update eases the blob shadow toward: zero while the character is held, the
		/// Awake-captured scale after it is dropped.
		/// </summary>
		private Vector3 						m_targetBlobShadowScale;
		/// <summary>
		/// Shared by all instances; UpdateStorageButton hides the store button every frame on any
		/// view that is not the one last tapped.
		/// </summary>
		private static PlacematNpcView 			s_selectedNpc;
		/// <summary>
		/// Deadline set on pointer down as Time.time plus tapTime; a pointer up before it counts as
		/// a tap rather than a hold.
		/// </summary>
		private float 							m_tapEndTime;
		public float 							tapTime = 0.4f;
		/// <summary>
		/// False while the animation loads; it becomes true when the pop-in tween completes or when
		/// an existing controller is adopted, and it gates drag and tap input.
		/// </summary>
		private bool 							m_isAnimLoaded;
		/// <summary>
		/// Viewport position of this view minus the touch's viewport position, recorded when a drag
		/// begins.
		/// </summary>
		private Vector2 							m_viewportOffset;

		/// <summary>
		/// Either loaded by LoadNpcAnimRoutine or taken from ViewModel.ExistingAnimController, and
		/// shared back to the view model after loading.
		/// </summary>
		private CollectNpcAnimController 		m_animController;
		private Vector3 						m_originalAnimScale;
		/// <summary>
		/// Shadow scale captured in Awake and restored as the target when a drag ends.
		/// </summary>
		private Vector3 						m_originalBlobScale;

		/// <summary>
		/// Request graphic handed over by the HandleDecorLoad callback; it is destroyed whenever
		/// the request button is hidden.
		/// </summary>
		private CollectNpcGraphicController 	m_graphicControllerInstance;

		public RectTransform 					rectTransform { get; private set; }

		public bool 							isDragging { get; private set; }
		/// <summary>
		/// Static, so it reports a drag on any placemat view, not just this one.
		/// </summary>
		public static bool 						isAnyNpcBeingDragged { get; private set; }

		private void Awake()
		{
			// Cache
			m_originalStoreButtonScale 	= m_storeButton.transform.localScale.x;
			// Cached because drags write anchoredPosition on every pointer move.
			rectTransform 				= GetComponent<RectTransform>();

			if ( m_blobShadow )
			{
				// The shadow starts at its authored scale, so Update has nothing to ease until a
				// pick-up changes the target.
				m_originalBlobScale 		= m_blobShadow.localScale;
				m_targetBlobShadowScale 	= m_originalBlobScale;
			}
			
			animLoader = new CollectionNpcAnimationLoader( this );

			// Reset
			m_storeButton.gameObject.SetActive( false );
			// Both buttons start hidden; UpdateStorageButton, OnPointerUp and UpdateDecorRequest
			// decide later when each appears.
			m_requestButton.gameObject.SetActive( false );
			
			// The splash stays off unless the loaded type turns out to be MIVILIN_PREMIUM.
			m_landingSplashEffectObject.SetActive( false );
		}

		private void OnEnable()
		{
			// Pairing AddListener here with RemoveListener in OnDisable keeps a disabled view from
			// getting clicks and stops a re-enable from registering the handlers twice.
			m_storeButton.onClick.AddListener( StoreNpc );
			m_requestButton.onClick.AddListener( ShowRequestDecorInventory );
		}

		private void OnDisable()
		{
			m_storeButton.onClick.RemoveListener( StoreNpc );
			m_requestButton.onClick.RemoveListener( ShowRequestDecorInventory );
		}

		private void Update()
		{
			UpdateStorageButton();

			if ( m_blobShadow )
			{
				// The blend fraction comes from this frame's deltaTime measured against 0.33 s, so
				// on a slower frame the shadow covers a larger share of the remaining gap.
				// Decorations skip this because their shadow reference is cleared.
				var ratio = Interpolate.EaseOutQuad( 0F, 1F, Time.deltaTime, 0.33F );
				m_blobShadow.localScale = Vector3.Lerp( m_blobShadow.localScale, m_targetBlobShadowScale, ratio );
			}
		}

		private void UpdateStorageButton()
		{
			// Release is detected globally, from the first touch or the left mouse button, and not
			// only when the release happens over this object.
			bool isMobileSelectTouchUp 	= Input.touchCount > 0 && Input.GetTouch( 0 ).phase == TouchPhase.Ended;
			bool isDesktopSelectTouchUp	= Input.GetMouseButtonUp( 0 );
			bool isSelectTouchUp 		= isMobileSelectTouchUp || isDesktopSelectTouchUp;

			// Because && binds tighter than ||, both buttons are hidden either on a release after
			// the tap deadline has passed, or on every frame in which another view, or none, is
			// the selected one.
			if ( isSelectTouchUp && ( m_tapEndTime < Time.time ) || s_selectedNpc != this )
			{
				m_storeButton.gameObject.SetActive( false );

				// After hiding the store button, the request button comes back only if a
				// decoration request exists and the character is neither held nor being stored.
				if ( !m_storeButton.gameObject.activeSelf && !string.IsNullOrEmpty( ViewModel.DecorationRequest ) && !ViewModel.IsPickedUp && !ViewModel.IsGettingStored && !m_requestButton.gameObject.activeSelf )
				{
					m_requestButton.gameObject.SetActive( true );
				}
			}
		}

		/// <summary>
		/// Setting a new, non-empty id renames the object and starts loading that type's animation.
		/// </summary>
		private string NpcId
		{
			get { return m_npcId; }
			set
			{
				// An unchanged id returns early, so repeated RefreshView calls do not restart the
				// load.
				if ( m_npcId == value ) return;

				m_npcId = value;

				// Clearing the id leaves the object's name and any running load as they are.
				if ( string.IsNullOrEmpty( NpcId ) ) return;

				name = "PlacematNpc-" + NpcId;

				// We are only expecting to display a single npcAnim throughout the lifetime of a placematNpcView
				StopAllCoroutines();
				// StopAllCoroutines first, so only one load routine runs for this view at a time.
				StartCoroutine( LoadNpcAnimRoutine( m_npcId ) );
			}
		}
		private  string m_npcId;

		public IPlacematNpcViewModel DebugViewModel
		{
			get { return ViewModel; }
		}

		private CollectionNpcAnimationLoader animLoader;

		private IEnumerator LoadNpcAnimRoutine( string npcTypeId )
		{
			if ( string.IsNullOrEmpty( npcTypeId ) )
			{
				LogIt.Error( "PlacematNpc", "LoadNpcAnim received a null or empty npcId" );
				yield break;
			}

			// The type is read through the database singleton, while the model data below comes
			// from the serialized database field.
			var tempNpcType = ( SmurfDatabase.Instance.GetNpcType( npcTypeId ) );

			if ( tempNpcType == NpcType.DECORATION )
			{
				// Decorations show no shadow; the shadow is zeroed and its reference dropped, so
				// Update and the other null checks skip it from then on.
				m_blobShadow.localScale = Vector3.zero;
				m_blobShadow = null;
			}
			else if ( tempNpcType == NpcType.MIVILIN_PREMIUM )
			{
				m_landingSplashEffectObject.SetActive( true );
			}

			m_isAnimLoaded = false;

			// A controller already taken from the view model is reused instead of loading another
			// one.
			if ( m_animController == null )
			{
				BasePlaceableData npcData;
				// The placeable data supplies the model data for the async loader; the routine
				// yields until the loader finishes and then reads its anim.
				m_mivilinDatabase.TryGetBasePlaceableData( npcTypeId, out npcData );
				var animResourceLoader = animLoader.GetAnimInstanceAsync( npcTypeId, npcData.modelData );
				yield return animResourceLoader;
				m_animController = animResourceLoader.anim;
            }

			if ( m_animController == null )
			{
				LogIt.Error( "PlacematNpc", "Failed to load anim for " + npcTypeId );
				yield break;
			}

			// If the view model already holds a different, active controller, that one is adopted
			// and the newly loaded one destroyed, so the view model keeps a single controller.
			if ( ViewModel.ExistingAnimController != null &&
				 ViewModel.ExistingAnimController.gameObject.activeInHierarchy &&
				 ViewModel.ExistingAnimController != m_animController
				)
			{
				// Partial fix for a bug that we can't completely characterize
				// In this path instead of letting the thing we created fade away until it gets unloaded, we destroy it.
				LogIt.Error( this, "Dang it, something snuck in an animation controller when we weren't looking." );
				LogIt.Garth( this, "ViewModel.ExistingAnimController.name: " + ViewModel.ExistingAnimController.name + ", m_animController.name: " + m_animController.name );
				GameObject.Destroy( m_animController.gameObject );
				m_animController = ViewModel.ExistingAnimController;
				m_isAnimLoaded = true;
			}
			else
			{
				// Otherwise the new controller is published to the view model so other code that
				// reads ExistingAnimController uses this instance.
				ViewModel.ExistingAnimController = m_animController;
				// SetParent keeps the world pose, so local position and scale are reset right
				// after to put the art at the parent's origin at unit scale.
				m_animController.transform.SetParent( m_npcAnimParentTransform, true );
				m_animController.transform.localPosition = Vector3.zero;
				m_animController.transform.localScale = Vector3.one;

				// Character offet is only relevent if `m_animController.ArtScalerRoot` is not null
				if ( m_animController.ArtScalerRoot != null )
				{
					m_animController.ArtScalerRoot.localPosition = Vector3.zero;
					Transform characterFlippedTransform = m_animController.ArtScalerRoot;
					// The store button is placed in world space m_storeButtonYOffset above the art
					// root.
					m_storeButton.transform.position	= characterFlippedTransform.transform.position + new Vector3( 0F, m_storeButtonYOffset, 0F );
				}

				var sortingLayer = m_animController.GetComponent<SortingLayer>();

				if ( sortingLayer != null )
					sortingLayer.sortingLayerName = "BubbleQueueMiddle";

				if ( m_npcAnimParentTransform != null )
				{
					m_npcAnimParentTransform.localScale = 0.00001F * Vector3.one; // local scale is used to override the placemat's scale
					// The parent grows from almost zero to 20 over 0.33 s with an overshoot.
					// m_isAnimLoaded becomes true only on completion, so input waits for the
					// pop-in to finish.
					m_npcAnimParentTransform.DOScale( 20F, 0.33F ).SetEase( Ease.OutBack ).OnComplete( () => { m_isAnimLoaded = true; } );
				}

				gameObject.SetLayerForChildren( 0, true );
			}

			// Applies every view-model property to the newly assigned controller.
			RefreshView();


		}

		#region dragging
		/// <summary>
		/// Both buttons are hidden on every drag event, even when the guards below then reject the
		/// drag.
		/// </summary>
		public void OnDrag( PointerEventData eventData )
		{
			m_storeButton.gameObject.SetActive( false );
			m_requestButton.gameObject.SetActive( false );

			if ( ViewModel == null								||	// model is here
				 !ViewModel.PickUpAndStorageEnabled				||
				 !m_isAnimLoaded								||	// anim is here to drag
				 ViewModel.IsGettingStored						||	// npc is not being stored
				 ViewModel.FtueFlag								|| // ftue blocked
				 m_animController == null						||	// anim controller is there
				 m_animController.clickTarget == null			||	// click target is there
				 m_animController.clickTarget.canvas == null	)   // canvas is there
			{
				return;
			}

			// set state flags
			isDragging = true;
			isAnyNpcBeingDragged = true;

			StopAllCoroutines();
			// Despite its name this is a plain call: it marks the view model picked up, hides the
			// shadow and enlarges the art.
			GrowRoutine();

			var canvas = m_animController.clickTarget.canvas;
			// The pointer's screen position is turned into a world point by the canvas camera, and
			// z is dropped.
			var newPosition 			= (Vector2) canvas.worldCamera.ScreenToWorldPoint( eventData.position );
			var scalerScale 			= ViewModel.ScalerParent.localScale;

			// The anchored position is the world position divided by the scaler scale; with a zero
			// scale that division would not give a usable position, so the world position from the
			// camera is used as it is.
			if ( !scalerScale.x.Equals ( 0F ) )
			{
				// Apply new location
				rectTransform.anchoredPosition 		= newPosition / ViewModel.ScalerParent.localScale.x;
			}
			else
			{
				rectTransform.position = ( Vector3 ) newPosition;
			}

			m_animController.SetSortingLayer( "OnTop" );

			// Writing the position back lets the view model track the drag; UpdatePlacematPosition
			// later applies it.
			ViewModel.PlacematLocalPosition = transform.localPosition;
		}

		public void OnEndDrag( PointerEventData eventData )
		{
			// Only drags that OnDrag actually accepted are ended here.
			if ( !isDragging )
				return;

			StopAllCoroutines();
			ShrinkRoutine();

			// After a drop the request button reappears if a request is still open.
			if ( !string.IsNullOrEmpty( ViewModel.DecorationRequest ) )
			{
				m_requestButton.gameObject.SetActive( true );
			}
		}

		/// <summary>
		/// Maps a 0–1 viewport point to canvas units centred on the canvas: with a width of 800, x
		/// 0.75 gives 0.75·800 − 400 = 200.
		/// </summary>
		private static Vector2 ViewportToCanvas( Vector2 viewportPosition, Canvas parentCanvas )
		{
			var parentRectTransform = parentCanvas.GetComponent<RectTransform>();
			return new Vector2( viewportPosition.x * parentRectTransform.sizeDelta.x - ( parentRectTransform.sizeDelta.x * 0.5F ),
							    viewportPosition.y * parentRectTransform.sizeDelta.y - ( parentRectTransform.sizeDelta.y * 0.5F ) );
		}

		/// <summary>
		/// Inverse of ViewportToCanvas: 200 on an 800-wide canvas gives 200/800 + 0.5 = 0.75. A
		/// null canvas returns the input unchanged.
		/// </summary>
		private static Vector2 CanvasToViewport( Vector2 canvasPosition, Canvas parentCanvas )
		{
			if ( parentCanvas == null )
				return canvasPosition;

			var parentRectTransform = parentCanvas.GetComponent<RectTransform>();
			return new Vector2( ( canvasPosition.x / parentRectTransform.sizeDelta.x ) + 0.5F,
							    ( canvasPosition.y / parentRectTransform.sizeDelta.y ) + 0.5F );
		}
		#endregion

		#region actually interacting with the object
		private void ShowRequestDecorInventory()
		{
			if ( ViewModel.FtueFlag )
				return;

			// Only pays out when the request service reports the request fulfilled: the
			// decoration's coin bonus spawns at the request graphic, the reward is logged, and the
			// request is removed.
			if ( SmurfsRequestService.Instance.HasFulfilledSmurfDecorRequest( ViewModel.UniqueNpcId ) )
			{
				// give coins for request
				DecorationData decorData = null;
				if ( m_mivilinDatabase.TryGetDecorationData( ViewModel.DecorationRequest, out decorData ) )
				{
					SmurfInventory.AddCoins( decorData.coinBonus, CoinEffector.SMURFREQUESTFILLED, null, true, m_requestGraphicContainer.TransformPoint( Vector3.zero ) );
				}

				Sony.Analytics.SmurfRequest_Event( SmurfRequestStateEnum.REWARDED, ViewModel.UniqueNpcId, ViewModel.DecorationRequest );

				SmurfsRequestService.Instance.RemoveSmurfDecorRequest( ViewModel.UniqueNpcId );

				// Clearing the request lets UpdateDecorRequest hide the button and destroy its
				// graphic. The character plays Happy and may not walk again for 2.5 s.
				ViewModel.DecorationRequest = null;
				ViewModel.DecorationRequestComplete = false;
				ViewModel.ShouldNotWalk = true;
				ViewModel.DoAnimationName = "Happy";
				ViewModel.IsWalking = false;
				ViewModel.EarliestWalkTime = Time.time + 2.5F;
				
				UpdateDecorRequest();
			}
		}

		private void StoreNpc()
		{
			// Set first, so UpdatePlacematPosition, UpdateIsPickedUp, UpdateWalking and the drag
			// and tap handlers stop acting on this character.
			ViewModel.IsGettingStored 			= true;
			ViewModel.IsWalking 				= false;

			m_requestButton.gameObject.SetActive( false );

			ViewModel.ExistingAnimController.DoAnimation( "Wave" );

			Transform goToTransform = null;
			var npcType = m_mivilinDatabase.GetNpcType( NpcId );

			var mainCollectionView = FindObjectOfType< CollectionPanesController >();
			if ( mainCollectionView != null )
			{
				// Decorations fly to the decorations tab and everything else to the other tab.
				goToTransform = npcType == NpcType.DECORATION ? mainCollectionView.GetTransformOfDecorationsTab() : mainCollectionView.GetTransformOfSmurfsTab();

				mainCollectionView.RefreshMissionsBadge();

				if ( goToTransform != null )
				{
					// Jumps once, 2 units high over 1.4 s, to 0.95 right of the tab, while the
					// scale sequence below runs alongside it for 0.8 + 0.7 = 1.5 s.
					transform.DOJump( goToTransform.position + new Vector3( 0.95F, 0F, 0F ), 2F, 1, 1.4F )
						.SetEase( Ease.InQuart );
				}
			}

			m_animController.SetSortingLayer( "OnTop" );

			// scale up, then down to 0
			var seq = DOTween.Sequence();
			seq.Append( transform.DOScale( 2F, 0.8F ) );
			seq.Append(transform.DOScale( 0F, 0.7F )
					.SetEase( Ease.InQuart )
					.OnComplete( () =>
						{
							// On completion the destination tab punches, the stored sound plays,
							// and the view model is flagged so it can react to the finished
							// storage animation.
							goToTransform.DOPunchScale( new Vector3( 0.3F, 0.3F, 0.3F ), 0.5F, 5, 1F );
							if ( m_npcStoredAudioClip )
							{
								AudioManager.instance.PlaySoundEffect( m_npcStoredAudioClip );
							}

							ViewModel.NpcFinishedStorageAnimation = true;

							// Decoration placed
							if ( npcType == NpcType.DECORATION )
							{
								// Storing a decoration also publishes a decoration-placed quest
								// event carrying -1 and the id.
								QuestEventBus.Publish( (int) QuestEventType.DECORATION_PLACED, -1, NpcId );
							}
						} ) );
			seq.Play();
		}
		#endregion

		#region pointer click
		public void OnPointerDown( PointerEventData eventData )
		{
			if ( ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded)
				return;

			// Pointer down only starts the tap window; the decision happens in OnPointerUp.
			m_tapEndTime = Time.time + tapTime; // we are setting the max time in which the tap has to finish here
		}

		public void OnPointerUp( PointerEventData eventData )
		{
			if ( ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded ||
				ViewModel.IsGettingStored || ViewModel.FtueFlag )
			{
				return;
			}

			// We need to make sure that if we're clicking anything else on the screen we're not also enabling the store
			// button
			if ( !isDragging && !eventData.dragging && Time.time < m_tapEndTime && !m_storeButton.gameObject.activeSelf )
			{
				// We can't touch any smurfs while there are multiple touches happening on the screen.
				if ( Input.touchCount > 1 )
					return;
				
				// show storage button
				m_storeButton.gameObject.SetActive( true );
				m_requestButton.gameObject.SetActive( false );

				// The button pops from zero to its cached scale over 0.4 s.
				m_storeButton.transform.localScale = Vector3.zero;
				m_storeButton.transform.DOScale( m_originalStoreButtonScale, 0.4F ).SetEase( Ease.OutBack );

				// Becoming the selected view makes every other view hide its store button on the
				// next Update.
				s_selectedNpc = this;
			}
		}
		#endregion


		#region latent animation helpers

		public void OnBeginDrag( PointerEventData eventData )
		{
			// Each guard returns before the viewport offset is recorded; the missing-reference
			// cases are also logged.
			if ( LoadingScreen.isLoading )
				return;

			if ( !m_isAnimLoaded )
				return;

			if ( ViewModel == null || !ViewModel.PickUpAndStorageEnabled || ViewModel.IsGettingStored )
				return;

			if ( ViewModel.ScalerParent == null )
			{
				LogIt.Error( this, "null scalerParent" );
				return;
			}

			if ( rectTransform == null )
			{
				LogIt.Error( this, "null rectTransform" );
				return;
			}

			if ( m_animController == null || m_animController.clickTarget == null )
			{
				LogIt.Error( this, "missing clickTarget" );
				return;
			}

			if ( m_animController.clickTarget.canvas == null || m_animController.clickTarget.canvas.worldCamera == null )
			{
				LogIt.Error( this, "missing canvas or camera" );
				return;
			}

			if ( eventData == null )
			{
				LogIt.Error( this, "null eventData" );
				return;
			}

			// Get the current touch position
			var viewportPosition 	= CanvasToViewport( ViewModel.ScalerParent.localScale.x * rectTransform.anchoredPosition, m_animController.clickTarget.canvas );
			var touchPosition 		= (Vector2) m_animController.clickTarget.canvas.worldCamera.ScreenToViewportPoint( eventData.position );

			m_viewportOffset = viewportPosition - touchPosition;
		}

		/// <summary>
		/// Eases localScale from its current value to the target over totalTime, waits one more
		/// frame, then sets the target exactly so rounding leaves no residue.
		/// </summary>
		private IEnumerator ScaleRoutine( Transform toScale, Vector3 targetScale, float totalTime )
		{
			Vector3 startScale = toScale.localScale;
			float elapsedTime = 0;

			while( elapsedTime < totalTime )
			{
				elapsedTime += Time.deltaTime;
				float lerpValue = Interpolate.EaseOutQuad( 0F, 1F, elapsedTime, totalTime );
				toScale.localScale = Vector3.Lerp( startScale, targetScale, lerpValue );
				yield return null;
			}

			yield return null;
			toScale.localScale = targetScale;
		}

		private void GrowRoutine()
		{
			ViewModel.IsPickedUp = true;

			m_targetBlobShadowScale = Vector3.zero;

			if ( m_animController.ArtScalerRoot != null )
			{
				// DOKill stops any running grow or shrink tween on the art root before the 1.25
				// scale-up starts, so the two tweens do not fight.
				m_animController.ArtScalerRoot.DOKill();
				m_animController.ArtScalerRoot.DOScale( new Vector3( 1.25F, 1.25F, 1F ), 0.33F );
			}
		}

		private void ShrinkRoutine()
		{
			if ( m_animController == null )
				return;

			// The shadow target returns to the Awake scale, and Update eases it back.
			m_targetBlobShadowScale = m_originalBlobScale;

			if ( m_animController != null && m_animController.ArtScalerRoot != null )
			{
				m_animController.ArtScalerRoot.DOKill();
				m_animController.ArtScalerRoot.DOScale( new Vector3( 1F, 1F, 1F ), 0.25F );
			}

			// The drag flags and the view model's picked-up state are cleared together, so
			// OnEndDrag ignores any later end event.
			isDragging = false;
			isAnyNpcBeingDragged = false;
			ViewModel.IsPickedUp = false;
		}
		#endregion

		public void SetSortingOrder( int order )
		{
			if ( m_animController != null )
			{
				m_animController.SetSortingOrder( order );
			}
		}

		/// <summary>
		/// Pausing the app while a character is held drops it, so it does not stay picked up on
		/// resume.
		/// </summary>
		private void OnApplicationPause( bool paused )
		{
			if ( !paused ) return;

			if ( m_animController != null && m_animController.pickedUp )
			{
				ShrinkRoutine();
			}
		}

		#region view model updates
		protected override void RefreshView()
		{
			// The controller is resolved first so the later updates have a target; UpdateNpcTypeId
			// may start the animation load.
			UpdateExistingAnimController();
			UpdateNpcTypeId();
			UpdatePlacematPosition();
			UpdateDirection();
			UpdateWalking(); // will trigger animation
			UpdateIsPickedUp();
			UpdateColor();

			// A pending one-shot animation is replayed only when walking is suspended.
			if ( ViewModel.ShouldNotWalk && !string.IsNullOrEmpty( ViewModel.DoAnimationName ) )
				TriggerAnimation( ViewModel.DoAnimationName );

			UpdateDecorRequest();
			UpdateDecorFulfill();
		}

		private void UpdateDirection()
		{
			if ( m_animController != null )
			{
				m_animController.Direction = ( ViewModel != null ) ? ViewModel.Direction : Vector2.zero;
			}
		}

		/// <summary>
		/// Each key updates only its own part of the view; unknown keys are logged.
		/// </summary>
		protected override void RefreshProperty( string key )
		{
			switch ( key )
			{
				case "IsWalking":
					UpdateWalking();
					break;
				case "Direction":
					UpdateDirection();
					break;
				case "DoAnimationName":
					TriggerAnimation( ViewModel.DoAnimationName );
					break;
				case "PlacematPosition":
					UpdatePlacematPosition();
					break;
				case "NpcTypeId":
					UpdateNpcTypeId();
					break;
				case "IsPickedUp":
					UpdateIsPickedUp();
					break;
				case "ExistingAnimController":
					UpdateExistingAnimController();
					break;
				case "EarliestWalkTime":
					break;
				case "TriggerDestroy":
					DestroySelf();
					break;
				case "BlockedFromDropped":
					UpdateColor();
					break;
				case "IsRequestingDecoration":
					UpdateDecorRequest();
					UpdateDecorFulfill();
					break;
				case "IsRequestDecorationFulfilled":
					UpdateDecorFulfill();
					break;
				// this section of RefreshProperty includes unused viewmodel properties. they are listed here so that
				// they are not reported as unknown keys.
				case "NpcFinishedStorageAnimation":
				case "TargetTilePosition":
				case "TilePosition":
				case "IsGettingStored":
				case "ShouldNotWalk":
				case "SetFtueFlag":
					break;
				default:
					LogIt.Error( this, "Not Implemented for key " + key );
					break;
			}
		}

		private void UpdateColor()
		{
			if ( m_animController == null ) return;

			var color = ( ViewModel.BlockedFromDropping ) ? m_cantPlaceColor : m_originalColor;
			m_animController.SetColor( color );
		}

		private void DestroySelf()
		{
			Destroy( gameObject );
		}

		private void UpdateExistingAnimController()
		{
			// Fills the controller from the view model only when none is set, and never replaces
			// one.
			if ( m_animController == null )
				m_animController = ( ViewModel != null ) ? ViewModel.ExistingAnimController : null;
		}

		private void UpdateIsPickedUp()
		{
			// While the character is being stored, pick-up changes are ignored.
			if ( ViewModel.IsGettingStored ) return;

			if ( m_animController != null )
			{
				m_animController.pickedUp = ViewModel.IsPickedUp;
				// Every pick-up change also resets the sorting layer to Default.
				m_animController.SetSortingLayer( "Default" );
			}

			if ( ViewModel.IsPickedUp && m_npcPickedUpClip )
			{
				AudioManager.instance.PlaySoundEffect( m_npcPickedUpClip );
			}
		}

		private void UpdateNpcTypeId()
		{
			NpcId = ( ViewModel != null ) ? ViewModel.NpcTypeId : null;
		}

		private void UpdatePlacematPosition()
		{
			if ( ViewModel == null || ViewModel.IsGettingStored )
				return;

			transform.localPosition = ViewModel.PlacematLocalPosition;
		}

		private void TriggerAnimation( string animationName )
		{
			if ( ViewModel == null )
			{
				LogIt.Error( this, "TriggerAnimation has a null ViewModel. How can this happen?" );
				return;
			}

			// Returns when the name is empty, or when walking is allowed and no animation is
			// pending.
			if ( ( !ViewModel.ShouldNotWalk && string.IsNullOrEmpty( ViewModel.DoAnimationName ) ) || string.IsNullOrEmpty( animationName ) )
			{
				return;
			}

			if ( m_animController != null )
			{
				m_animController.DoAnimation( animationName );
			}

			// Clearing both values makes the animation play once.
			ViewModel.DoAnimationName = string.Empty;
			ViewModel.ShouldNotWalk = false;
		}

		private void UpdateWalking()
		{
			if ( m_animController != null )
			{
				// The character walks only when the view model says so and it is not being stored.
				m_animController.IsWalking = !ViewModel.IsGettingStored && ViewModel != null && ViewModel.IsWalking;
			}
		}

		private void UpdateDecorRequest()
		{
			// The request graphic is fetched asynchronously into the container and handed back
			// through HandleDecorLoad.
			if ( !m_requestButton.gameObject.activeSelf && !string.IsNullOrEmpty( ViewModel.DecorationRequest ) )
			{
				CollectionNpcGraphicLoader.GetGraphicInstance( ViewModel.DecorationRequest, HandleDecorLoad, m_requestGraphicContainer );
				m_requestButton.gameObject.SetActive( true );
			}
			else if ( m_requestButton.gameObject.activeSelf )
			{
				// The button and graphic go away when the request is cleared or the character is
				// picked up.
				if ( string.IsNullOrEmpty( ViewModel.DecorationRequest ) )
				{
					GameObject.Destroy( m_graphicControllerInstance.gameObject );
					m_requestButton.gameObject.SetActive( false );
				}
				else if ( ViewModel.IsPickedUp )
				{
					GameObject.Destroy( m_graphicControllerInstance.gameObject );
					m_requestButton.gameObject.SetActive( false );
				}
			}
		}

		private void HandleDecorLoad( CollectNpcGraphicController npcGraphicController )
		{
			m_graphicControllerInstance = npcGraphicController;
		}

		private void UpdateDecorFulfill()
		{
			// The fulfilled marker is toggled only when its state differs from
			// DecorationRequestComplete.
			if ( !m_fulfilledImage.activeSelf && ViewModel.DecorationRequestComplete )
			{
				m_fulfilledImage.SetActive( true );
			}
			else if ( m_fulfilledImage.activeSelf && !ViewModel.DecorationRequestComplete )
			{
				m_fulfilledImage.SetActive( false );
			}
		}
		#endregion
	}
}
