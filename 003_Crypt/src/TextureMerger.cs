/*
 * The signature of a callback that is given a GameObject once texture-merge loading finishes.
 */
using UnityEngine;

public delegate void TexMergeLoadingCallback( GameObject _obj );
