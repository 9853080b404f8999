namespace ZenroVia
{
    /// <summary>
    /// 매입/매출 구분 (customers.biztype 와 같은 값)
    /// </summary>
    enum BizMode
    {
        /// <summary>
        /// Values match customers.biztype, so renumbering breaks stored rows.
        /// </summary>
        BUY = 0,
        SALE = 1,
        BOTH = 2,
    }

    /// <summary>
    /// 회계전표 구분 (accountbook_d.slip_type) : 1 출금, 2 입금, 3 차변, 4 대변, 5 결산차변, 6 결산대변
    /// </summary>
    enum AccountBookType : sbyte
    {
        /// <summary>
        /// Members keep the stored slip_type codes, so these numbers must not change; codes 1 and 5
        /// have no member here.
        /// </summary>
        DepositSlip = 2,
        Debit = 3,
        Credit = 4,
        CloseCr = 6,
    }

    /// <summary>
    /// 차변/대변 (accounts.balance_side)
    /// </summary>
    enum AccountDrCrType : sbyte
    {
        Debit = 0,
        Credit = 1,
    }

    /// <summary>
    /// 회계 거래처 구분 (account_cust 의 원본 코드 필드)
    /// </summary>
    enum AccountCustType
    {
        None = 0,
        Normal = 1,
        Bankbook = 2,
        CreditCard = 3,
    }

    /// <summary>
    /// 회계처리 상태 (sale_m.acnt_stat)
    /// </summary>
    enum AccountbookSATE : sbyte
    {
        NO_DATA_SAVED = 0,
        ALREADY_READ = 1,
        DATA_SAVED = 2,
    }

    /// <summary>
    /// 판매 구분 (sale_d.slip_type) : 새 행의 기본값 0 이 일반
    /// </summary>
    enum SaleType : sbyte
    {
        /// <summary>
        /// Normal must stay 0, because new sale_d rows default to 0.
        /// </summary>
        Normal = 0,
        Return = 1,
        Discard = 2,
    }

    /// <summary>
    /// 쇼핑몰 구분 (sale_d.shop_type)
    /// </summary>
    enum ShopType
    {
        GODO5 = 1,
    }
}
