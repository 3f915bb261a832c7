/*
 * Holds the values used to initialise an effect, at present just its strength.
 */
using UnityEngine;

//=============================================================================
/*! 
 * @brief エフェクト初期化用パラメータ
 *
 *
 */
//=============================================================================
public struct EffectParam
{
	public	float				power;							// エフェクトの強さ
};
