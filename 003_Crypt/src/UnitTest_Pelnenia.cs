/*
 * Empty MonoBehaviour; attaching it adds no behaviour.
 */
using UnityEngine;

public class UnitTest_Pelnenia : MonoBehaviour
{
}
