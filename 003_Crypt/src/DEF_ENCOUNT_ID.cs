/**
 *
 * @file		DEF_ENCOUNT_ID.h
 * @brief		エンカウントIDの情報がまとめられたファイル
 *
 *  #define 定義のみ
 *  他ミドルウェア依存情報とは一切依存しない記述以外は行なわないこと
 */

public class DEF_ENCOUNT_ID{
	// 不明
	public const uint UNKNOWN							= 0;			///< 不明

	// フィールド
	public const uint Q001								= 0x5834CBBC;    ///< エンカウントID

}
