/*
 * Wires the about screen's buttons to screen events, and shows the data-collection toggle and the
 * privacy settings button only when the consent law set allows consent. The parameterless init
 * override passes the inherited event stream, a lazily lifted dialog factory and the public lawSet
 * field into the public init, then runs base init. Clicking privacy settings clones the GDPR
 * consent prefab under this screen and stores a back action that destroys the clone. Either
 * handleBack or the consent gate's completion destroys the clone and clears that action.
 */
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.modules.legal_gates;
using JetBrains.Annotations;
using Rackspace.Collections.Immutable;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
	public class AboutScreen : Screen {
		[SerializeField, NotNull] UIClickForwarder close;
		[SerializeField, NotNull] UIClickForwarder termsOfService;
		[SerializeField, NotNull] UIClickForwarder privacyPolicy;
        [SerializeField, NotNull] DataCollectionToggle dataCollection;
        [SerializeField, NotNull] UIClickForwarder privacySettings;
        [SerializeField, NotNull] GDPRConsentBinding.GDPRConsentBindingPrefab gdprPrefab;

        /// <summary>
        /// None means a back press falls through to the base screen handling; Some holds the action
        /// that closes an open consent UI.
        /// </summary>
        private Option<System.Action> backAction = Option< System.Action>.None;

        /// <summary>
        /// The parameterless init reads this, and its asGlobal and asGDPR views decide which
        /// consent controls are shown.
        /// </summary>
        public DataCollectionConsent lawSet;

		private AboutScreen() { }
        
		public void Dispose() {}
        protected override void init() {
			init(
				eventStream: this.eventStream, 
				dialogFactory: F.lazyLift(this.dialogFactory),
				lawSet : lawSet
				);
			base.init();
		}

		public void init(
			IObserver<ScreenEvent> eventStream,
            LazyVal<DialogFactory> dialogFactory,
            DataCollectionConsent lawSet
		) {
			// Every subscription is tied to gameObject, and both legal links push an open-url
			// event tagged with baseScreenName.
			privacyPolicy.onClick.subscribe(
			    gameObject,
			    _ => eventStream.push(new ScreenEventOpenUrl("http://kids-studio.example/KidsPrivacyPolicy.html", baseScreenName))
			);
			termsOfService.onClick.subscribe(
			    gameObject,
			    _ => eventStream.push(new ScreenEventOpenUrl("http://kids-studio.example/KidsTermOfUse.html", baseScreenName))
			);
			close.onClick.subscribe(
			    gameObject,
			    _ => eventStream.push(ScreenEventBackClicked.once)
			);
        
            // Data Collection GLOBAL
            var canConsentGlobal = lawSet.asGlobal.fold(false, _ => _.canConsent);
            // A missing global law folds to false, so the toggle is hidden unless a global law
            // exists and allows consent.
            dataCollection.gameObject.SetActive( canConsentGlobal );
            if( canConsentGlobal ) {
               // The result is discarded with forSideEffects; building Init is what connects the
               // toggle to the dialog factory.
               new DataCollectionToggle.Init(
               dataCollection,
               dialogFactory
               ).forSideEffects();
            }
            
            // PRIVACY SETTINGS
            var canConsentGDPR = lawSet.asGDPR.fold(false, _ => _.canConsent);
            // Uses the same fold rule: with no GDPR law, or one that disallows consent, the button
            // is hidden and gets no click handler.
            privacySettings.gameObject.SetActive( canConsentGDPR );
            if( canConsentGDPR ) {
               // Each click clones a new consent UI, and a second click while one is open
               // overwrites backAction, so a back press then destroys only the newest clone.
               privacySettings.onClick.subscribe(
                  gameObject,
                  __ => { 
                     // Instantiate a new instance of the consent UI prefab.
                     var instance = gdprPrefab.prefab.clone( 
                        parent: transform 
                     );
               
                     // Set up back functionality
                     backAction = new System.Action( () => Object.Destroy( instance.gameObject ) ).some();
                     
                     // Show the Consent UI and register onComplete to close it.
                     GDPRConsent.startGDPRGate( 
                        instance, 
                        F.none<LORVARELAnalytics>()
                     ).onComplete(  _ => { 
                        // close GDPR-collected consent UI.
                        Object.Destroy( instance.gameObject ); 
                        // reset back button functionality.
                        backAction = Option< System.Action>.None;  
                     }
                     );
                  }
               );
            }
            
		}

		public override bool handleBack()
		{
			System.Action action;
			// valueOut returns true and fills action only when a back action is stored.
			if( backAction.valueOut( out action ) ) {
				action();
				// Clearing it means a second back press reaches base.handleBack instead of
				// destroying the same object again.
				backAction = Option<System.Action>.None;
				return true;
			}
			else return base.handleBack();
		}
	}
}
