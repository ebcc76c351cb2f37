using System.Collections;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Loads NPC animation controllers; the loads run as coroutines of the owner, so they end with
    /// it.
    /// </summary>
    public class CollectionNpcAnimationLoader
    {
        /// <summary>
        /// Waits until the load is done; anim is the loaded controller.
        /// </summary>
        public class AnimRequest : CustomYieldInstruction
        {
            public CollectNpcAnimController anim { get; internal set; }

            public override bool keepWaiting
            {
                get { return anim == null; }
            }
        }

        private readonly MonoBehaviour m_owner;

        public CollectionNpcAnimationLoader(MonoBehaviour owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// The controller is made on a later frame, as a new object named after the model (or the
        /// id when there is no model), carrying the controller and its SortingLayer.
        /// </summary>
        public AnimRequest GetAnimInstanceAsync(string id, string modelData)
        {
            var request = new AnimRequest();
            m_owner.StartCoroutine(LoadRoutine(request, id, modelData));
            return request;
        }

        private IEnumerator LoadRoutine(AnimRequest request, string id, string modelData)
        {
            yield return null;

            var animObject = new GameObject(string.IsNullOrEmpty(modelData) ? id : modelData);
            animObject.AddComponent<SortingLayer>();
            request.anim = animObject.AddComponent<CollectNpcAnimController>();
        }
    }
}
