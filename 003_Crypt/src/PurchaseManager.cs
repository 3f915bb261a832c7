/*
 * Drives in-app purchases through PurchasePlugin and tracks progress in a PurchaseState value that
 * other code polls through the static Wait and Is methods. Private callbacks that take a string
 * message from the plugin move that state forward. Each purchase is also recorded in parallel
 * charge-slot arrays in PlayDataManager.NetworkSystemData (task code, product ID, price, receipt,
 * signature), so an unreported purchase survives an app restart. Setup must run first and ends in
 * Initialized or InitializeFailed. RequestPayment then writes the current reservation into a slot,
 * the receipt and signature callbacks fill that slot in that order, and CleanupUnfinishedPurchase
 * reports every complete slot to the server and clears it. All static members go through the
 * single scene instance returned by Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Net;
using libgss;

/// <summary>
/// 購入周りの処理
/// </summary>
public class PurchaseManager : MonoBehaviour
{
    //---------------------------------------------------------------------------
    #region  Constant

    public enum PurchaseState
    {
        /// <summary>
        /// Declaration order is used as a progression: Setup returns for any value from
        /// Initializing upward and RequestProduct refuses anything below Initialized, so None,
        /// InitializeFailed and Initializing must stay first and new states belong after
        /// Initialized.
        /// </summary>
        None,
        InitializeFailed,
        Initializing,
        Initialized,
        RequestProducts,
        ResponseProducts,
        ResponseNoProducts,
        RequestConsumeCheck,
        ResponseConsumeSuccess,
        ResponseConsumeFailed,
        RequestPayment,
        RequestPaymentConsume,
        ResponsePaymentSuccess,
        ResponsePaymentCancel,
        ResponsePaymentNotAllowed,
        ResponsePaymentError,
        Num,
    }

    /// <summary>
    /// Tri-state handshake for a waiting coroutine: Pending is set before waiting and a callback
    /// replaces it with Success or Failure; None means no run has started.
    /// </summary>
    public enum PurchaseResult
    {
        None,
        Pending,
        Success,
        Failure,
    }

    /// <summary>
    /// One product entry parsed from an "id,price" pair in OnResponseProduct; price stays 0 when
    /// the pair has no comma.
    /// </summary>
    public struct ProductInfo
    {
        public string id;
        public uint price;
    }
    #endregion

    /// <summary>
    /// True once PurchasePlugin.Setup has been called in this process; it is static while the state
    /// lives on the instance, and it is cleared after InitializeFailed so the next Setup calls the
    /// plugin again.
    /// </summary>
    private static bool s_setuped = false;

    private static PurchaseManager s_instance = null;
    /// <summary>
    /// Caches the first PurchaseManager found in the scene on first use; it stays null while none
    /// exists, and the static accessors below dereference it, so calling them without an instance
    /// throws NullReferenceException.
    /// </summary>
    private static PurchaseManager Instance
    {
        get
        {
            if ( s_instance == null )
            {
                s_instance = (PurchaseManager)FindObjectOfType(typeof(PurchaseManager));
            }
            return s_instance;
        }
    }

    //---------------------------------------------------------------------------
    #region  Member buffer

    private PurchaseState m_purchaseState = PurchaseState.None;
    /// <summary>
    /// Stored on the instance rather than statically; plugin callbacks such as OnInitialized write
    /// the field directly, and only this class can assign the property.
    /// </summary>
    public static PurchaseState CurPurchaseState
    {
        get{ return Instance.m_purchaseState; }
        private set{ Instance.m_purchaseState = value; }
    }

    /// <summary>
    /// Returned by reference, not copied: RequestProduct clears this list and OnResponseProduct
    /// appends to it, so a caller holding it sees both changes.
    /// </summary>
    private List<ProductInfo> m_productsInfo = new List<ProductInfo>();
    public static List< ProductInfo > ProductsInfo
    {
        get{ return Instance.m_productsInfo; }
    }
    
    private string m_receipt = null;
    public static string Receipt
    {
        get{ return Instance.m_receipt; }
        private set{ Instance.m_receipt = value; }
    }

    /// <summary>
    /// Handshake between CleanupUnfinishedPurchase and the inventory callbacks: Pending before
    /// PurchasePlugin.RequestConsumeInventory, then OnConsumedInventorySuccedded or
    /// OnFinishPaymentRestored sets Success and OnConsumedInventoryFailed sets Failure.
    /// </summary>
    private PurchaseResult m_prEndConsumeInventory = PurchaseResult.None;
    /// <summary>
    /// Pending while a CleanupUnfinishedPurchase run is in progress; a second run started meanwhile
    /// sees Pending and exits without doing anything.
    /// </summary>
    private PurchaseResult m_prCleanupUnfinishedPurchase = PurchaseResult.None;
    #endregion
    
    //---------------------------------------------------------------------------
    #region  Properties

    #endregion
    
    //---------------------------------------------------------------------------
    #region  Static methods
    public static void AddLog( string _log )
    {
    }
    /// <summary>
    /// From None the state becomes Initializing, the plugin is set up, and OnInitialized or
    /// OnInitializedFailed later gives the result. After InitializeFailed the flag and state are
    /// reset so the plugin is set up again. If the flag is already true while the state is None, as
    /// with a fresh instance in the same process, the state jumps straight to Initialized without
    /// calling the plugin. Any call made while initializing or later returns at once.
    /// </summary>
    public static void Setup()
    {
        if ( CurPurchaseState >= PurchaseState.Initializing ){
            // 初期化済み or 初期化中
            return;
        }

        AddLog( "PM.Setup" );
        if (CurPurchaseState == PurchaseState.InitializeFailed) {
            s_setuped = false;
            CurPurchaseState = PurchaseState.None;
        }
        if (!s_setuped) {
            CurPurchaseState = PurchaseState.Initializing;
            PurchasePlugin.Setup();
            s_setuped = true;
        } else {
            CurPurchaseState = PurchaseState.Initialized;
        }
        // Loads the saved slots and current reservation before they are inspected; a leftover
        // chrgTaskCD is written into a slot if no slot holds it yet, and then duplicate unpaid
        // slots are merged.
        PlayDataManager.NetworkSystemData.LoadCharge();
        if (Instance != null) {
            if (!string.IsNullOrEmpty(PlayDataManager.NetworkSystemData.chrgTaskCD)) {
                // 課金開始時にチケット入力状態にしてアプリを落としたりしていた場合があります
                Instance.SetCurrentPaymentStatus();
            }
            Instance.ClearDuplicateTask();
        }
    }

    /// <summary>
    /// Rebuilds the charge slots without duplicate unpaid entries. A slot with no receipt is
    /// dropped when the list already holds an entry with the same product ID and no receipt; since
    /// slots are read from 19 down to 0, the highest-indexed unpaid copy survives, and slots with
    /// receipts are always kept. Survivors are written back from index 0, reversing their order,
    /// and the rest are cleared. Example: 0:A unpaid, 1:B, 2:A unpaid becomes 0:A (old slot 2),
    /// 1:B, others empty.
    /// </summary>
    private void ClearDuplicateTask(bool _no_save = false)
    {
        // 同じ課金IDが複数入っていた場合、課金キャンセル後に片方の課金が消費されていない場合があります。
        // これは基本的に課金消費が高速化されるまでの暫定対策です。
        GDDNetworkSystemData system_data = PlayDataManager.NetworkSystemData;

        List<ChargeInfo> temp_charge_list = new List<ChargeInfo>();
        
        // The fixed bounds 19 and 20 rely on every chrg array holding at least 20 entries; entries
        // past index 19 are neither read nor cleared.
        for (int i = 19; i >= 0; i--) {
            if (string.IsNullOrEmpty(system_data.chrgReserverProductIDArray[i])) {
                continue;
            }
            // 重複チェック
            string reserve_id = system_data.chrgReserverProductIDArray[i];
            ChargeInfo latest_duplicate_charge = null;
            if (string.IsNullOrEmpty(system_data.chrgReceiptArray[i])) {
                // An entry already in the list that has a receipt does not count as a duplicate;
                // the search goes on for one without a receipt.
                foreach (var charge_info in temp_charge_list) {
                    if (string.Compare(charge_info.product_id, reserve_id) != 0) {
                    } else {
                        if (!string.IsNullOrEmpty(charge_info.recipt)) {
                            // 課金済みなので最初の見つかったIDを残す
                        } else {
                            latest_duplicate_charge = charge_info;
                            break;
                        }
                    }
                }
            }
            if (latest_duplicate_charge != null)  {
                continue; // 重複していたのでリストに追加しない
            }

            ChargeInfo charge = new ChargeInfo();
            charge.task_cd = system_data.chrgTaskCDArray[i];
            charge.product_id = system_data.chrgReserverProductIDArray[i];
            charge.price = system_data.chrgReserveProductPriceArray[i];
            charge.recipt = system_data.chrgReceiptArray[i];
            charge.signature = system_data.chrgSignatureArray[i];
            temp_charge_list.Add(charge);
        }

        // リストを元に保存
        for (int i = 0; i < 20; i++) {
            if (temp_charge_list.Count <= i) {
                // データが足りない分は初期化
                system_data.chrgTaskCDArray[i] = string.Empty;
                system_data.chrgReserverProductIDArray[i] = string.Empty;
                system_data.chrgReserveProductPriceArray[i] = 0;
                system_data.chrgReceiptArray[i] = string.Empty;
                system_data.chrgSignatureArray[i] = string.Empty;
            } else {
                // リストから保存
                system_data.chrgTaskCDArray[i] = temp_charge_list[i].task_cd;
                system_data.chrgReserverProductIDArray[i] = temp_charge_list[i].product_id;
                system_data.chrgReserveProductPriceArray[i] = temp_charge_list[i].price;
                system_data.chrgReceiptArray[i] = temp_charge_list[i].recipt;
                system_data.chrgSignatureArray[i] = temp_charge_list[i].signature;
            }
        }
        // _no_save lets CleanupUnfinishedPurchase fold this rewrite into its own final
        // SaveChargeStatus.
        if (!_no_save) {
            system_data.SaveChargeStatus();
        }
    }

    /// <summary>
    /// These predicates only read CurPurchaseState, giving outside code a way to poll the
    /// asynchronous plugin requests started below.
    /// </summary>
    public static bool WaitResponseProducts()
    {
        return CurPurchaseState == PurchaseState.RequestProducts;
    }
    public static bool WaitResponseConsumeItems(){
        return CurPurchaseState == PurchaseState.RequestConsumeCheck;
    }
    public static bool IsFailedConsumeItems()
    {
        return CurPurchaseState == PurchaseState.ResponseConsumeFailed;
    }
    public static bool WaitResponsePayment(){
        // RequestPaymentConsume still counts as waiting, because the purchase was made but the
        // server report in CleanupUnfinishedPurchase has not finished.
        return CurPurchaseState == PurchaseState.RequestPayment || CurPurchaseState == PurchaseState.RequestPaymentConsume;
    }
    public static bool IsSuccessPayment()
    {
        return CurPurchaseState == PurchaseState.ResponsePaymentSuccess;
    }
    public static bool IsCancelPayment()
    {
        // NotAllowed is reported as a cancel here, not as an error.
        return CurPurchaseState == PurchaseState.ResponsePaymentCancel
            || CurPurchaseState == PurchaseState.ResponsePaymentNotAllowed;
    }
    /// <summary>
    /// 商品情報リクエスト
    /// </summary>
    /// <param name="_ids">商品のID一覧</param>
    public static bool RequestProduct( string[] _ids )
    {
        // Refuses None, InitializeFailed and Initializing; every state from Initialized on passes,
        // including one where another request is still waiting.
        if ( CurPurchaseState < PurchaseState.Initialized ){
            // 初期化セットアップ中 or 初期化失敗
            AddLog( "[ERROR]  PM.RequestProduct state:" + CurPurchaseState.ToString() );
            return false;
        }
        
        // 保持データをクリアしといて
        ProductsInfo.Clear();

        // プラグイン用のIDリスト作成
        string buffer = string.Empty;
        // Joins the IDs with commas for the plugin, e.g. {"a","b"} gives "a,b"; an empty array
        // gives an empty string and a null array throws at _ids.Length.
        for ( int i = 0; i < _ids.Length; i ++ ){
            if ( 0 < i ){
                buffer += ",";
            }
            buffer += _ids[i];
        }
        bool result = PurchasePlugin.RequestProducts( buffer );
        if (result) {
            // The state moves to RequestProducts only when the plugin accepted the call;
            // OnResponseProduct or OnResponseNoProduct ends the wait.
            CurPurchaseState = PurchaseState.RequestProducts;
        } else {
            AddLog( "[ERROR]  PM.RequestProduct Plugin Fail" ); 
        }
        return result;
    }
    /// <summary>
    /// Does not check the current state: it forces RequestConsumeCheck, which
    /// CleanupUnfinishedPurchase later turns into ResponseConsumeSuccess or, through
    /// CleanupUnfinishedPurchaseError, ResponseConsumeFailed.
    /// </summary>
    public static void ConsumeItems(){
        CurPurchaseState = PurchaseState.RequestConsumeCheck;
        Instance.StartCoroutine(CleanupUnfinishedPurchase(false));
    }
    /// <summary>
    /// Checks only PurchasePlugin.CanPurchase, not the initialization state. The two overloads
    /// differ only in how the product is named to the plugin.
    /// </summary>
    public static bool RequestPayment( uint _productIndex ){
        
        if ( !PurchasePlugin.CanPurchase() ){
            AddLog( "purchasing not allowed." );
            return false;
        }
        
        bool result = PurchasePlugin.RequestPayment( _productIndex );
        
        if (result) {
            CurPurchaseState = PurchaseState.RequestPayment;
            // The current reservation (chrgTaskCD, chrgReserveID, chrgReservePrice) must already
            // be in NetworkSystemData, because it is copied into a free slot here; clearing the
            // unknown-error flag keeps OnApplicationPause from treating this new request as
            // finished.
            Instance.SetCurrentPaymentStatus();
            Instance.m_pendingPaymentUnknownError = false;
        } else {
            AddLog( "[ERROR]  PM.RequestPayment Plugin Fail" ); 
        }
        return result;
    }
    public static bool RequestPayment( string _productId )
    {
        if ( !PurchasePlugin.CanPurchase() ){
            AddLog( "purchasing not allowed." );
            return false;
        }
        
        bool result = PurchasePlugin.RequestPayment( _productId );
        
        if (result) {
            CurPurchaseState = PurchaseState.RequestPayment;
            Instance.SetCurrentPaymentStatus();
            Instance.m_pendingPaymentUnknownError = false;
        } else {
            AddLog( "[ERROR]  PM.RequestPayment Plugin Fail" ); 
        }
        return result;
   }
    /// <summary>
    /// Delays a reported cancel so that a purchase notification arriving shortly after can still
    /// take effect; it does nothing unless the state is RequestPayment when it starts.
    /// </summary>
    private IEnumerator CancelPayment(){

        if (CurPurchaseState != PurchaseState.RequestPayment) {
            yield break;
        }
        
        // The wait counts frames, not seconds: 2 / 0.034 is about 58.8, so it ends after 59
        // frames, which is about two seconds only near 30 frames per second.
        float remainTime = 2f;// 売り切れの際でも2秒後にはキャンセルにする

        while( 0 < remainTime ){
            yield return null;
            remainTime -= 0.034f;
        }
        
        // If the state became RequestPaymentConsume during the wait, the purchase is reported
        // instead; otherwise the slot of the current task code and the current reservation are
        // cleared and the state becomes ResponsePaymentCancel.
        if (CurPurchaseState == PurchaseState.RequestPaymentConsume) {
            // iOSで購入キャンセルの通知が取れなかった場合があるので、購入完了として処理
            base.StartCoroutine(CleanupUnfinishedPurchase(false));
        } else {
            ResetCurrentPaymentStatus(true);

            CurPurchaseState = PurchaseState.ResponsePaymentCancel;
        }
    }

    /// <summary>
    /// 課金状況を保存
    /// </summary>
    private void SetCurrentPaymentStatus()
    {
        // Copies the current reservation into the first slot whose task code or product ID is
        // empty, with empty receipt and signature, and saves. The loop keeps scanning after
        // choosing a slot, because a later slot already holding chrgTaskCD cancels the write:
        // slots X, empty, Y with chrgTaskCD Y pick slot 1, then meet Y at slot 2 and store
        // nothing. With no free slot nothing is stored or saved. An empty chrgTaskCD compares
        // equal to an empty-string task code, so it is not stored while such a slot exists.
        GDDNetworkSystemData system_data = PlayDataManager.NetworkSystemData;

        // 課金状態を更新
        // キャンセル用の情報格納場所を探す
        int save_reserve_index = -1;
        for (int i = 0; i < system_data.chrgTaskCDArray.Length; i++) {
            if (string.Compare(system_data.chrgTaskCDArray[i], system_data.chrgTaskCD) == 0) {
                // 既に格納済みだった？
                save_reserve_index = -1;
                break;
            }
            if (save_reserve_index >= 0) continue;
            if (string.IsNullOrEmpty(system_data.chrgTaskCDArray[i]) || string.IsNullOrEmpty(system_data.chrgReserverProductIDArray[i])) {
                // 空いてる場所を優先
                save_reserve_index = i;
            }
        }
        
        if (save_reserve_index >= 0) {
            system_data.chrgTaskCDArray[save_reserve_index] = system_data.chrgTaskCD;
            system_data.chrgReserverProductIDArray[save_reserve_index] = system_data.chrgReserveID;
            system_data.chrgReserveProductPriceArray[save_reserve_index] = system_data.chrgReservePrice;
            system_data.chrgReceiptArray[save_reserve_index] = string.Empty;
            system_data.chrgSignatureArray[save_reserve_index] = string.Empty;
            system_data.SaveChargeStatus();
        }
    }

    /// <summary>
    /// 課金状況をリセットします。
    /// </summary>
    private void ResetCurrentPaymentStatus(bool _is_cancel = false)
    {
        // Clears the slot whose task code equals chrgTaskCD, then the current reservation, with a
        // single SaveChargeStatus at the end because ResetCurrentPayment is told not to save. If
        // no slot matches, it returns before touching the current reservation.
        GDDNetworkSystemData system_data = PlayDataManager.NetworkSystemData;
        int save_reserve_index = -1;
        for (int i = 0; i < system_data.chrgTaskCDArray.Length; i++) {
            if (string.Compare(system_data.chrgTaskCDArray[i], system_data.chrgTaskCD) == 0) {
                save_reserve_index = i;
                break;
            }
        }
        if (save_reserve_index < 0) {
            return; // 見つからなかったのでリセットしない
        }
        // 状態をリセットする場所
        int save_reset_index = save_reserve_index;

        if (save_reset_index >= 0) {
            // リセットします
            system_data.chrgTaskCDArray[save_reset_index] = string.Empty;
            system_data.chrgReserverProductIDArray[save_reset_index] = string.Empty;
            system_data.chrgReserverProductIDArray[save_reset_index] = string.Empty;
            system_data.chrgSignatureArray[save_reset_index] = string.Empty;
            system_data.chrgReceiptArray[save_reset_index] = string.Empty;
            system_data.chrgReserveProductPriceArray[save_reset_index] = 0;
        }
        ResetCurrentPayment(true);
        system_data.SaveChargeStatus();
    }

    /// <summary>
    /// Clears only the current reservation fields, not any slot; pass true when the caller saves
    /// afterwards.
    /// </summary>
    private void ResetCurrentPayment(bool _not_save = false)
    {
        // 保持してるだけなのでリセット
        PlayDataManager.NetworkSystemData.chrgTaskCD = string.Empty;
        PlayDataManager.NetworkSystemData.chrgReserveID = string.Empty;
        PlayDataManager.NetworkSystemData.chrgReservePrice = 0;
        if (!_not_save) {
            PlayDataManager.NetworkSystemData.SaveChargeStatus();
        }
    }

    /// <summary>
    /// アプリを強制終了した時に残った未決済の商品を回収する
    /// </summary>
    /// <returns></returns>
    public static IEnumerator CleanupUnfinishedPurchase( bool _ignoreConsume = false )
    {
        // さらにインスタンスが開放されてたら何もできない
        if (Instance == null)
        {
            CleanupUnfinishedPurchaseError();
            yield break;
        }

        // 初期化中なら完了までまち
        while (CurPurchaseState == PurchaseState.Initializing) {
            yield return null;
        }
        // 初期化失敗だったり非対応プラットフォームならエラー
        if (CurPurchaseState == PurchaseState.InitializeFailed)
        {
            CleanupUnfinishedPurchaseError();
            yield break;
        }
        if (!PurchasePlugin.CanPurchase())
        {
            CleanupUnfinishedPurchaseError();
            yield break;
        }
        if(Instance.m_prEndConsumeInventory == PurchaseResult.Pending
            || Instance.m_prCleanupUnfinishedPurchase == PurchaseResult.Pending)
        {
            // すでに継続中の処理が保留中なら何もしない
            yield break;
        }
        // Set before the first wait so an overlapping call exits at the check above;
        // CleanupUnfinishedPurchaseError turns it into Failure, and the end of this method into
        // Success.
        Instance.m_prCleanupUnfinishedPurchase = PurchaseResult.Pending;

        if (!_ignoreConsume) {

            // Inventory消費完了の報告待ちを開始
            Instance.m_prEndConsumeInventory = PurchaseResult.Pending;

            // Inventory消費要求
            PurchasePlugin.RequestConsumeInventory();

            // 完了まで待つ
            while (Instance.m_prEndConsumeInventory == PurchaseResult.Pending) {
                yield return null;
            }
            
            // Failure comes only from OnConsumedInventoryFailed; it aborts before any slot is
            // reported, leaving all slots for a later run.
            if(Instance.m_prEndConsumeInventory == PurchaseResult.Failure)
            {
                CleanupUnfinishedPurchaseError();
                yield break;
            }
        }
        // 返答受け取り

        // サーバーに課金完了を報告する
        GDDNetworkSystemData nsd = PlayDataManager.NetworkSystemData;
        int consume_num = 0;
        MenuNetBehaviour op = new MenuNetBehaviour(Instance.gameObject);
        int consume_num_max = nsd.chrgReserverProductIDArray.Length;
        for (int i = 0; i < consume_num_max; i++) {
            string productId = nsd.chrgReserverProductIDArray[i];
            if (string.IsNullOrEmpty(productId)) {
                continue;
            }
            // リザーブは課金のために確保したが課金しなかったスロット
            string recipt = nsd.chrgReceiptArray[i];
            string signature = nsd.chrgSignatureArray[i];
            // A slot that never received both a receipt and a signature is left untouched, so it
            // can still be completed later or merged by ClearDuplicateTask.
            if (string.IsNullOrEmpty(recipt) || string.IsNullOrEmpty(signature)) {
                continue;
            }

            Debug.Log("### ConsumeInventoryItem productId: " + productId);
            int productIndex = -1;
            // Item code and amounts come from the product table at the index where the product ID
            // is found, searched over its first 20 entries; when the ID is absent the slot is kept
            // and nothing is sent.
            for (int j = 0; j < 20; j++) {
                if (productId == nsd.chrgProductID[j]) {
                    productIndex = j;
                    break;
                }
            }
            if (productIndex < 0) {
                Debug.Log("### ConsumeInventoryItem productId not found.");
            } else {
                uint item_cd = nsd.chrgItemCD[productIndex];
                uint item_amount = nsd.chrgItemAmount[productIndex];
                uint item_bonus_amount = nsd.chrgBonusAmount[productIndex];
                // The price sent is the one saved in the slot at reservation time.
                uint item_price = nsd.chrgReserveProductPriceArray[i];
                string task_code = nsd.chrgTaskCDArray[i];

                // 通信
                op.Run(MenuGameDataUtil.FairyShopFinishPurchaseCoroutine2(task_code, recipt, item_cd, item_amount, item_cd, item_bonus_amount, item_price, signature));

                // 待つ
                while (op.CheckBusy()) {
                    yield return null;
                }
                // On charge_already_purchased the slot is cleared without counting it as consumed;
                // any other error keeps the slot for the next run. Each clear is saved at once, so
                // an exit partway through the loop does not resend slots already finished.
                if( op.IsError() ){
                    if(op.GetErrorCode() == NetErrorCode.ErrorCode.charge_already_purchased){
                        // TransactionID重複エラーの場合はキャンセルとして扱う
                        nsd.chrgReserverProductIDArray[i] = string.Empty;
                        nsd.chrgTaskCDArray[i] = string.Empty;
                        nsd.chrgReceiptArray[i] = string.Empty;
                        nsd.chrgSignatureArray[i] = string.Empty;
                        nsd.chrgReserveProductPriceArray[i] = 0;
                        nsd.SaveChargeStatus();
                    }
                } else {
                    nsd.chrgReserverProductIDArray[i] = string.Empty;
                    nsd.chrgTaskCDArray[i] = string.Empty;
                    nsd.chrgReceiptArray[i] = string.Empty;
                    nsd.chrgSignatureArray[i] = string.Empty;
                    nsd.chrgReserveProductPriceArray[i] = 0;
                    nsd.SaveChargeStatus();
                    consume_num++;
                    Debug.Log("### ConsumeInventoryItem productId: " + productId + " consumed.");
                }
            }
        }

        // 終了フラグ
        nsd.chrgReserve = false;
        Instance.ResetCurrentPayment(true);
        Instance.ClearDuplicateTask(true);
        nsd.SaveChargeStatus();
        // Only the two waiting states change: a consume check succeeds even when nothing was
        // reported, while a payment consume with consume_num 0 becomes ResponsePaymentError. Any
        // other state, such as a cancel set meanwhile, is left as it is.
        if (CurPurchaseState == PurchaseState.RequestConsumeCheck) {
            CurPurchaseState = PurchaseState.ResponseConsumeSuccess;
        } else if (CurPurchaseState == PurchaseState.RequestPaymentConsume) {
            if (consume_num == 0) {
                // 課金が処理されていなかった場合は処理しませんでしたというエラー報告する
                CurPurchaseState = PurchaseState.ResponsePaymentError;
            } else {
                CurPurchaseState = PurchaseState.ResponsePaymentSuccess;
            }
        }
        
        Instance.m_prCleanupUnfinishedPurchase = PurchaseResult.Success;
        yield break;
    }

    /// <summary>
    /// 未完了の課金処理をエラー終了させる
    /// </summary>
    static void CleanupUnfinishedPurchaseError(){
        // Maps the two waiting states to their failure results and leaves any other state alone.
        // The handshake becomes Failure only if it was Pending, so an error found before this run
        // marked itself Pending does not overwrite an earlier run's result.
        if (CurPurchaseState == PurchaseState.RequestConsumeCheck) {
            CurPurchaseState = PurchaseState.ResponseConsumeFailed;
        } else if (CurPurchaseState == PurchaseState.RequestPaymentConsume) {
            CurPurchaseState = PurchaseState.ResponsePaymentError;
        }
        if (Instance.m_prCleanupUnfinishedPurchase == PurchaseResult.Pending) {
            Instance.m_prCleanupUnfinishedPurchase = PurchaseResult.Failure;
        }
    }
    #endregion

    /// <summary>
    /// Inventory消費完了
    /// </summary>
    /// <param name="_msg">Message.</param>
    private void OnConsumedInventorySuccedded(string _msg)
    {
        AddLog( "OnConsumedInventorySuccedded()" );
        // The Pending check keeps a callback that arrives when no consume request is waiting from
        // changing a finished result; the message text is not inspected.
        if(m_prEndConsumeInventory == PurchaseResult.Pending)
        {
            m_prEndConsumeInventory = PurchaseResult.Success;
        }
    }
    /// <summary>
    /// Inventory消費失敗
    /// </summary>
    /// <param name="_msg">Message.</param>
    private void OnConsumedInventoryFailed(string _msg)
    {
        AddLog( "OnConsumedInventoryFailed()" );
        if(m_prEndConsumeInventory == PurchaseResult.Pending)
        {
            m_prEndConsumeInventory = PurchaseResult.Failure;
        }
    }

    /// <summary>
    /// 課金アイテムの回復完了
    /// </summary>
    /// <param name="_msg">Message.</param>
    private void OnFinishPaymentRestored(string _msg)
    {
        AddLog( "OnFinishPaymentRestored()" );
        // Counts as successful inventory consumption for a waiting CleanupUnfinishedPurchase, the
        // same as OnConsumedInventorySuccedded.
        if(m_prEndConsumeInventory == PurchaseResult.Pending)
        {
            m_prEndConsumeInventory = PurchaseResult.Success;
        }
    }

    #region  Monobehaviour methods

    /// <summary>
    /// Instance returns the first PurchaseManager found, so any other copy removes this component,
    /// not its GameObject, when it wakes.
    /// </summary>
    private void Awake()
    {
        // インスタンスは重複禁止
        if ( Instance != this ){
            Destroy( this );
        }
    }
    void OnDestroy()
    {
    }
    void OnGUI(){
        
    }
    #endregion   
    
    //---------------------------------------------------------------------------
    #region  ...

    /// <summary>
    /// プラグイン初期化完了
    /// </summary>
    private void OnInitialized( string _msg ){
        AddLog( "OnInitialized(" + _msg + ")" );
        // CleanupUnfinishedPurchase waits while the state is Initializing, so this assignment
        // releases any run already waiting.
        m_purchaseState = PurchaseState.Initialized;
    }

    /// <summary>
    /// プラグイン初期化失敗
    /// </summary>
    private void OnInitializedFailed( string _msg ){
        AddLog( "OnInitializedFailed(" + _msg + ")" );
        m_purchaseState = PurchaseState.InitializeFailed;
    }

    /// <summary>
    /// 商品要求準備完了
    /// </summary>
    private void OnRequestProduct( string _msg ){
        AddLog( "OnRequestProduct(" + _msg + ")" );
    }

    /// <summary>
    /// 商品要求返答
    /// </summary>
    private void OnResponseProduct( string _msg ){
        AddLog( "OnResponseProduct" );
        
        // Parses entries separated by ';', each "id,price", e.g. "a,120;b,240" appends {a,120} and
        // {b,240}. Entries are only appended, so RequestProduct clears the list first. An empty
        // message or a trailing ';' adds an entry with an empty ID and price 0; a price that is
        // not an unsigned integer makes UInt32.Parse throw before the state is set.
        string[] tokens = _msg.Split( ';' );
        foreach ( var t in tokens )
        {
            string[] info = t.Split( ',' );
            ProductInfo p;
            p = new ProductInfo();
            if ( 1 <= info.Length ) p.id = info[0];
            if ( 2 <= info.Length ) p.price = UInt32.Parse( info[1] );
            m_productsInfo.Add( p );
            
			AddLog( "[id:" + p.id + " price:" + p.price + "]" );
        }

        m_purchaseState = PurchaseState.ResponseProducts;
    }
    /// <summary>
    /// 商品要求返答---なし
    /// </summary>
    private void OnResponseNoProduct( string _msg ){
        AddLog( "!OnResponseNoProduct!" );

        m_purchaseState = PurchaseState.ResponseNoProducts;
    }

    /// <summary>
    /// 課金ダイアログ準備完了
    /// </summary>
    private void OnRequestPayment( string _msg ){
        AddLog( "OnRequestPayment(" + _msg + ")" );
    }
    /// <summary>
    /// 課金実行中
    /// </summary>
    private void OnPaymentPurchasing( string _msg ){
        AddLog( "OnPaymentPurchasing(" + _msg + ")" );
    }
    /// <summary>
    /// 課金完了
    /// </summary>
    private void OnPaymentPurchased(string _msg)
    {
        AddLog("OnPaymentPurchased\n" + _msg);
        // Moves a waiting payment to RequestPaymentConsume, files the receipt JSON into a slot,
        // and reports complete slots without asking the plugin to consume inventory; a slot is
        // reported only if its signature has also arrived through
        // OnPaymentPurchased_SendSignature.
        if (CurPurchaseState == PurchaseState.RequestPayment)
        {
            CurPurchaseState = PurchaseState.RequestPaymentConsume;
        }
        // 大丈夫だとは思いますが、念の為
        SetReciptPaymentPuachased(_msg);
        base.StartCoroutine(CleanupUnfinishedPurchase(true));
    }
    /// <summary>
    /// 課金成功
    /// </summary>
    /// <param name="_msg"></param>
    private void OnPaymentSucceeded(string _msg)
    {
        // Forces RequestPaymentConsume whatever the current state, and runs the full cleanup
        // including the plugin inventory consume.
        CurPurchaseState = PurchaseState.RequestPaymentConsume;
        base.StartCoroutine(CleanupUnfinishedPurchase(false));
    }
    /// <summary>
    /// 課金中何らかの理由で失敗(キャンセル，売り切れ)
    /// </summary>
    private void OnPaymentFailed( string _msg ){
        AddLog( "OnPaymentFailed(" + _msg + ")" );
        
        // Dispatches on the exact message text: a plain cancel is delayed through CancelPayment,
        // the Android cancel takes effect at once, "Unknown" is rechecked after a delay, and any
        // text not listed becomes ResponsePaymentError.
        if(_msg == "PaymentCancelled")
        {
            // 購入キャンセル
            base.StartCoroutine(CancelPayment());
        }
        else if(_msg == "PaymentCancelledAndroid")
        {
            // GooglePlayから「購入キャンセル」の応答が来たので即時キャンセル処理を行う
            CurPurchaseState = PurchaseState.ResponsePaymentCancel;
        }
        else if( _msg == "Unknown")
        {
            // 保留中の不明エラー
            base.StartCoroutine(PendingPaymentUnknownError());
        }
        else if( _msg == "NotAllowed" )
        {
            // 購入失敗「購入が許可されていません」
            CurPurchaseState = PurchaseState.ResponsePaymentNotAllowed;
        }
        else
        {
            // 不明な理由で課金失敗
            CurPurchaseState = PurchaseState.ResponsePaymentError;
        }
    }

    /// <summary>
    /// Runs on both pause and resume. While an "Unknown" failure is pending and the payment is
    /// still waiting, the state is promoted to RequestPaymentConsume so that
    /// PendingPaymentUnknownError reports the slots instead of failing.
    /// </summary>
    private void OnApplicationPause( bool _pause_state )
    {
        // 課金ダイアログへ移動からの復帰の場合はEscしいるかもしれないので調べる
        if(CurPurchaseState == PurchaseState.RequestPayment 
            && m_pendingPaymentUnknownError == true)
        {
            CurPurchaseState = PurchaseState.RequestPaymentConsume;
        }
    }

    /// <summary>
    /// True only during the wait in PendingPaymentUnknownError; RequestPayment clears it for each
    /// new request.
    /// </summary>
    private bool m_pendingPaymentUnknownError = false;
    /// <summary>
    /// 課金の不明エラー
    /// </summary>
    /// <returns></returns>
    private IEnumerator PendingPaymentUnknownError()
    {
        // Waits the same 59 frames as CancelPayment, then reports the slots if the state reached
        // RequestPaymentConsume, or marks the payment failed otherwise.
        m_pendingPaymentUnknownError = true;
        float remainTime = 2f;
        while (0 < remainTime) {
            yield return null;
            remainTime -= 0.034f;
        }
        if (CurPurchaseState == PurchaseState.RequestPaymentConsume) {
            // Inventory消費完了報告の後にOnFinishPaymentRestored()が呼ばれなかった場合があるので、
            // ここで処理する
            StartCoroutine(CleanupUnfinishedPurchase());
        } else {
            CurPurchaseState = PurchaseState.ResponsePaymentError;
        }
        m_pendingPaymentUnknownError = false;
    }

    /// <summary>
    /// 課金成功でレシートを渡す前の仕事
    /// </summary>
    /// <param name="_msg"></param>
    private void OnPaymentPurchased_SendPurchase(string _msg)
    {
        AddLog("OnPaymentPurchased_SendPurchase");
        SetReciptPaymentPuachased(_msg);
    }

    /// <summary>
    /// Slot that received the last receipt, kept so the signature callback that follows can be
    /// stored beside it; -1 when no receipt was placed.
    /// </summary>
    private int m_lastSetSendPurchaseIndex = -1;
    /// <summary>
    /// 課金したレシートの退避
    /// </summary>
    /// <param name="_recipt"></param>
    private void SetReciptPaymentPuachased(string _recipt)
    {
        // Files a receipt JSON into a slot by its productId and orderId. Without both it returns
        // early, leaving the index from an earlier call in place. Nothing is saved here; the
        // receipt is written to storage by a later SaveChargeStatus, such as the one after the
        // signature arrives.
        string product_id = string.Empty;
        string transactionId = string.Empty;

        JSONObject jsonObject = JSONObject.parse(_recipt);
        if (jsonObject == null || jsonObject.available == false) return;

        product_id = JSONHelper.GetString(jsonObject, "productId");
        transactionId = JSONHelper.GetString(jsonObject, "orderId");
        AddLog("### productId=>" + product_id + " transactionId=>" + transactionId);
        if (string.IsNullOrEmpty(product_id) || string.IsNullOrEmpty(transactionId)) {
            return;
        }
        GDDNetworkSystemData system_data = PlayDataManager.NetworkSystemData;
        int save_reserve_num = system_data.chrgReserverProductIDArray.Length;
        m_lastSetSendPurchaseIndex = -1;

        // まずはレシートの重複があるか調べてセットする
        for (int i = 0; i < save_reserve_num; i++) {
            if (string.IsNullOrEmpty(system_data.chrgReceiptArray[i])) {
                continue;
            }
            JSONObject json_object = JSONObject.parse(system_data.chrgReceiptArray[i]);
            string save_reserve_transaction_id = string.Empty;
            save_reserve_transaction_id = JSONHelper.GetString(json_object, "orderId");
            if (string.IsNullOrEmpty(save_reserve_transaction_id)) {
                continue;
            }
            if (transactionId == save_reserve_transaction_id) {
                m_lastSetSendPurchaseIndex = i;
                break;
            }
        }

        if (m_lastSetSendPurchaseIndex < 0) {
            for (int i = 0; i < save_reserve_num; i++) {

                // Otherwise the first slot with the same product ID takes the receipt. When the
                // current reservation is for this product, only the slot with the current task
                // code qualifies; otherwise slots holding both receipt and signature are skipped,
                // and one with a receipt but no signature is overwritten. If none qualifies, the
                // receipt is dropped and the index stays -1.
                if (system_data.chrgReserverProductIDArray[i] == product_id) {
                    if (!string.IsNullOrEmpty(system_data.chrgTaskCD)
                        && !string.IsNullOrEmpty(system_data.chrgReserveID)
                        && system_data.chrgReserveID == product_id) {
                        if (system_data.chrgTaskCD != system_data.chrgTaskCDArray[i]) {
                            // 課金状態更新で既にタスクCDが確定しているので
                            // TaskCDが異なる場合はレシートの格納をしない
                            continue;
                        }
                    } else if (!string.IsNullOrEmpty(system_data.chrgReceiptArray[i])
                        && !string.IsNullOrEmpty(system_data.chrgSignatureArray[i])) {
                        // レシートか署名が確定しているものはすでにレシートを持つ格納領域なので対象外
                        continue;
                    }
                    system_data.chrgReceiptArray[i] = _recipt;
                    m_lastSetSendPurchaseIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 課金成功でレシートを渡した後の仕事
    /// </summary>
    /// <param name="_msg"></param>
    private void OnPaymentPurchased_SendSignature(string _msg)
    {
        // Must follow the receipt callback: the signature goes into the slot chosen there, the
        // slots are saved, and the index is reset so a second signature is ignored.
        AddLog("OnPaymentPurchased_SendSignature");
        GDDNetworkSystemData system_data = PlayDataManager.NetworkSystemData;
        if (m_lastSetSendPurchaseIndex < 0) {
            return;
        }
        system_data.chrgSignatureArray[m_lastSetSendPurchaseIndex] = _msg;
        system_data.SaveChargeStatus();
        m_lastSetSendPurchaseIndex = -1;
    }

    /// <summary>
    /// 課金情報回復
    /// </summary>
    private void OnPaymentRestored( string _msg ){
        AddLog( "OnPaymentRestored(" + _msg + ")" );
    }

    /// <summary>
    /// 課金－詳細不明
    /// </summary>
    private void OnPaymentOther( string _msg ){
        AddLog( "OnPaymentOther" );
    }

    /// <summary>
    /// 消費実行成功
    /// </summary>
    private void OnConsumedSuccess( string _msg ){
        // Sets the consume result directly, without the handshake fields used by
        // CleanupUnfinishedPurchase.
        AddLog( "OnConsumedSuccess" );
        CurPurchaseState = PurchaseState.ResponseConsumeSuccess;
    }

    /// <summary>
    /// 消費実行失敗
    /// </summary>
    private void OnConsumedFailed( string _msg ){
        CurPurchaseState = PurchaseState.ResponseConsumeFailed;
    }

    private void AddLogPlugin( string _log ){
    }

    /// <summary>
    /// AppStoreのレシートから指定キーの値を取り出す
    /// </summary>
    private string GetMatchingKeysValueInAppStoreRecipt( string _key, string _text ){
        // Finds key = value; with optional quotes around both, where the value uses only letters,
        // digits and the characters _ = + / . For example, key k in text "k" = "ab+/="; yields
        // ab+/=. The key is inserted into the pattern unescaped, so regex characters in it act as
        // pattern syntax.
        string value = string.Empty;
        try {
            Match match = Regex.Match( _text, "\\\"*" + _key + "\\\"*\\s*=\\s*\\\"*([0-9a-zA-Z_=\\+/\\.]+)\\\"*;" );
            // When nothing matches, Groups[1].Value is empty, so an empty string is returned; a
            // null text or an invalid pattern throws inside the try and also yields an empty
            // string.
            if ( match != null && match.Groups.Count >= 2 ){
                value = match.Groups[1].Value;
            }
        } catch ( Exception ) {
        }
        return value;
    }

    #endregion
    
    //---------------------------------------------------------------------------
    private class ChargeInfo{
        public string task_cd = null;
        public string product_id = null;
        public string recipt = null;
        public string signature = null;
        public uint price = 0;
    }
}
