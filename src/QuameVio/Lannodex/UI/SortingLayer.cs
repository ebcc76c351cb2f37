using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The draw layer and order of an object's art.
    /// </summary>
    public class SortingLayer : MonoBehaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }
}
