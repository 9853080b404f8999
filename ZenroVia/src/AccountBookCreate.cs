using System;
using System.Text;
using MjLib.DB;
using System.Data;

namespace ZenroVia
{
    /// <summary>
    /// 착불 데이터 입력
    /// </summary>
    class AccountBookCreate
    {
        AccountBookMstTable m_dbMst;
        AccountBookDetTable m_dbDet;

        DataTable m_dtTableMst;
        DataTable m_dtTableDet;
        DataRow m_dtRowMst;

        MjLib.DB.Database m_db;

        /// <summary>
        /// -1 means no master is saved or loaded. Detail, update and delete methods fail until
        /// CreateMaster or LoadAccountBook succeeds.
        /// </summary>
        int m_MasterIndex;

        /// <summary>
        /// ERP_DB를 이용한 전표 저장 객체 생성자
        /// </summary>
        /// <param name="_db"></param>
        public AccountBookCreate(MjLib.DB.Database _db)
        {
            m_db = _db;
            m_dbMst = new AccountBookMstTable(m_db);
            m_dbDet = new AccountBookDetTable(m_db);

            m_MasterIndex = -1;

            this.CreateEmptyTable();
        }

        /// <summary>
        /// 전표 저장에 필요한 빈 테이블 생성
        /// </summary>
        private void CreateEmptyTable()
        {
            // Both tables start empty but carry the database schema, so GetNewRow can fill
            // defaults by column type.
            m_dtTableMst = m_db.GetEmptyDataTable("accountbook_m");
            m_dtTableDet = m_db.GetEmptyDataTable("accountbook_d");
        }
                
        /// <summary>
        /// 전표 저장 시작
        /// </summary>
        /// <param name="_date">전표 일자</param>
        /// <param name="_ocode">사무소 코드</param>
        /// <returns>
        /// -1 : 헤더 저장 실패
        /// 0 이상 : 저장된 전표 인덱스 반환
        /// 헤더만 저장되고, 디테일이 추가되어 있지 않으면 0이 반환됨
        /// 따라서, 전표 저장에 성공한 경우는 반환값이 1 이상. (-1, 0의 경우는 실패로 간주하면 됨)
        /// </returns>
        public int CreateMaster(DateTime _date, int _ocode, DataInputPath _inputType,  int _dataCreator = -1, string _remarks = "")
        {
            // A creator of -1 is stored as 0.
            if (_dataCreator == -1)
                _dataCreator = 0;

            if (!this.CreateLocalMaster(_date, _ocode, _inputType, _dataCreator, _remarks))
                return -1;

            return this.SaveMaster();
        }
         
        /// <summary>
        /// 전표 저장 메모리 테이블에 헤더부분 저장
        /// </summary>
        /// <param name="_date">전표 일자</param>
        /// <param name="_ocode">사무소 코드</param>
        /// <returns></returns>
        private bool CreateLocalMaster(DateTime _date, int _ocode, DataInputPath _inputType, int _dataCreator, string _remarks = "")
        {
            if (m_dtTableMst == null || m_dtTableDet == null)
                return false;

            // Starting a new voucher drops the previous one from memory only. Nothing is deleted
            // in the database.
            if (m_dtTableMst.Rows.Count > 0)
            {
                m_dtTableMst.Clear();
                m_dtTableDet.Clear();
                m_dtRowMst = null;
                m_MasterIndex = -1;
            }

            m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);

            m_dtRowMst["dealdate"] = _date;
            m_dtRowMst["ocode"] = _ocode;
            m_dtRowMst["input_type"] = _inputType;
            m_dtRowMst["data_creator"] = _dataCreator;
            m_dtRowMst["data_updater"] = _dataCreator;
            m_dtRowMst["remarks"] = _remarks;

            // On failure the new row stays in the master table. The next call clears it because
            // the table is not empty.
            if (!m_dbMst.IsValidInput(TableBase.SaveMode.ADDNEW, m_dtRowMst))
                return false;

            return true;
        }

        /// <summary>
        /// 전표 마스터-디테일 테이블에 저장
        /// </summary>
        /// <returns>
        /// -1 : 헤더 저장 실패
        /// 0 이상 : 저장된 전표 인덱스 반환
        /// 헤더만 저장되고, 디테일이 추가되어 있지 않으면 0이 반환됨
        /// </returns>
        public int SaveMaster()
        {
            // CreateLocalMaster already checked validity, so the insert skips a second check.
            if (!m_dbMst.InsertRow(m_dtRowMst, true))
                return -1;

            // InsertRow writes the generated id into midx. The unbox needs an Int32 column.
            m_MasterIndex = (int)m_dtRowMst["midx"];
            return m_MasterIndex;
        }

        /// <summary>
        /// 전표 디테일(-1 사용함)
        /// </summary>
        /// <param name="_acntSlipType"></param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount"></param>
        /// <param name="_briefNo"></param>
        /// <param name="_briefCont"></param>
        /// <param name="_acntCustomerCode"></param>
        /// <param name="_billNoteCode"></param>
        /// <returns></returns>
        private int AddDetailMain(AccountBookType _acntSlipType, string _accountCode, double _amount,
                                    sbyte _briefNo, string _briefCont, string _acntCustomerCode,
                                    string _billNoteCode, int _dataCreator)
        {
            // Example: with no details the first seq is -1 + 2 = 1, then 3, then 5. The maximum
            // comes from the local table, so after LoadAccountBook the numbering continues from
            // the loaded rows.
            int detailSeq = this.GetLastDetailSeq() + 2; // 1회에 2라인씩 건너 띄면서 등록하므로,

            DataRow dr = m_dbDet.GetNewRow(m_dtTableDet);

            // With no current master this is -1, so CreateMaster or LoadAccountBook must succeed
            // before details are added.
            dr["midx"] = m_MasterIndex;
            dr["seq"] = detailSeq;
            dr["slip_type"] = (sbyte)_acntSlipType;
            dr["account_code"] = _accountCode;

            // 적요는 DB에서 조회합니다.
            if (!string.IsNullOrWhiteSpace(_acntCustomerCode)) dr["ac_ccode"] = _acntCustomerCode;
            // A positive brief number takes the text from the briefs table, and _briefCont is then
            // ignored.
            if (_briefNo > 0)
            {
                dr["brief_no"] = _briefNo;
                dr["brief_cont"] = AccountBriefsTable.GetBriefCont(_accountCode, _acntSlipType, _briefNo, m_db);
            }
            else if (!string.IsNullOrWhiteSpace(_briefCont))
            {
                dr["brief_cont"] = _briefCont;
            }

            // Only one side gets the amount. The other side keeps the value GetNewRow gave it.
            if (this.GetAcntDrCr(_acntSlipType) == AccountDrCrType.Debit)
                dr["dr_amt"] = _amount;
            else
                dr["cr_amt"] = _amount;

            if (!string.IsNullOrWhiteSpace(_billNoteCode)) dr["billnote_code"] = _billNoteCode;

            dr["data_creator"] = _dataCreator;
            dr["data_updater"] = _dataCreator;

            // A row that fails here stays in the local detail table, and its seq still counts
            // toward the next one.
            if (!m_dbDet.IsValidInput(TableBase.SaveMode.ADDNEW, dr))
                return -1;

            if (!m_dbDet.InsertRow(dr, m_dtRowMst, true, false))
                return -1;

            // Returns the seq, which is at least 1, on success, or -1 on failure.
            return detailSeq;
        }

        /// <summary>
        /// 어음 일반전표입력 화면 전용(Dr<->Cr)
        /// </summary>
        /// <param name="_acntSlipType"></param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount"></param>
        /// <param name="_briefNo"></param>
        /// <param name="_briefCont"></param>
        /// <param name="_acntCustomerCode"></param>
        /// <param name="_billNoteCode"></param>
        /// <returns></returns>
        public int AddDetailBillNote(AccountBookType _acntSlipType, string _accountCode, double _amount,
            sbyte _briefNo, string _briefCont, string _acntCustomerCode, string _billNoteCode)
        {
            return this.AddDetailBillNote(_acntSlipType, _accountCode, _amount, _briefNo,
                                            _briefCont, _acntCustomerCode, _billNoteCode, 0);
        }

        public int AddDetailBillNote(AccountBookType _acntSlipType, string _accountCode, double _amount,
            sbyte _briefNo, string _briefCont, string _acntCustomerCode, string _billNoteCode, int _dataCreator)
        {
            return this.AddDetailMain(_acntSlipType, _accountCode, _amount, _briefNo,
                                        _briefCont, _acntCustomerCode, _billNoteCode, _dataCreator);
        }

        /// <summary>
        /// 일반 입력에 의한 전표 입력
        /// 그 외에는 AddDetailBillNote()를 이용할 것
        /// </summary>
        /// <param name="_acntSlipType"></param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount"></param>
        /// <param name="_briefNo"></param>
        /// <param name="_briefCont"></param>
        /// <param name="_acntCustomerCode"></param>
        /// <returns></returns>
        public int AddDetail(AccountBookType _acntSlipType, string _accountCode, double _amount,
                                sbyte _briefNo, string _briefCont, string _acntCustomerCode = "", int _dataCreator = -1)
        
        {
            if (_dataCreator == -1)
                _dataCreator = 0;

            return this.AddDetailMain(_acntSlipType, _accountCode, _amount, _briefNo, _briefCont, _acntCustomerCode, null, _dataCreator);
        }
        
        /// <summary>
        /// 전표 삭제
        /// </summary>
        /// <param name="_masterIndex"></param>
        /// <returns></returns>
        public bool DeleteMaster(int _masterIndex)
        {
            if (m_dtTableMst == null || m_dtTableDet == null)
                return false;

            // Any voucher can be deleted by index, details included. Local state is reset only
            // when it is the current voucher.
            if (m_dbMst.DeleteRow(_masterIndex.ToString(), false))
            {
                // 현재 처리된 결과가 지워지면, 나머지도 초기화해줌
                if (m_MasterIndex == _masterIndex)
                {
                    m_dtTableMst.Clear(); m_dtTableDet.Clear();
                    m_dtRowMst = null;
                    m_MasterIndex = -1;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 전표에 등록된 모든 디테일 삭제
        /// </summary>
        /// <returns></returns>
        public int DeleteAllDetails()
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1)
                return -1;

            // The local detail table is cleared only when the database removed rows. The master
            // stays current, so details can be added again.
            int cnt = m_dbMst.DeleteDetails(m_MasterIndex);
            if (cnt > 0) m_dtTableDet.Clear();
            return cnt;
        }

        /// <summary>
        /// 선택된 디테일 삭제
        /// </summary>
        /// <param name="_rowIndex">삭제될 디테일의 로컬 테이블 인덱스</param>
        /// <returns>ERP_DB에서는 seq에 의해 삭제됨. 로컬 테이블의 인덱스(_rowIndex)도 삭제해버림</returns>
        public bool DeleteDetail(int _rowIndex)
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1)
                return false;

            // _rowIndex must not be negative, because a negative value throws on the row lookup.
            if (_rowIndex >= m_dtTableDet.Rows.Count)
                return true; // 존재하지 않으면, 성공으로 스킵

            bool result = m_dbDet.DeleteRow(this.m_MasterIndex.ToString(), m_dtTableDet.Rows[_rowIndex]["seq"].ToString(), false);
            // The local row is removed only after the database delete succeeds, so later rows move
            // down by one index.
            if (result) m_dtTableDet.Rows.Remove(m_dtTableDet.Rows[_rowIndex]);
            return result;
        }

        /// <summary>
        /// 전표 마스터 데이터 로컬 테이블로 읽어들임
        /// </summary>
        /// <param name="_masterIndex">전표 인덱스(midx)</param>
        /// <returns></returns>
        public bool LoadMaster(int _masterIndex)
        {
            if (m_dtTableMst == null || m_dtTableDet == null)
                return false;

            if (m_dtTableMst.Rows.Count > 0)
            {
                m_dtTableMst.Clear(); m_dtTableDet.Clear();
                m_dtRowMst = null;
                m_MasterIndex = -1;
            }

            StringBuilder strQuery = new StringBuilder();

            strQuery.Append("SELECT m.*");
            strQuery.Append(" FROM accountbook_m m");
            // The index is an int, so it goes into the query unquoted.
            strQuery.AppendFormat(" WHERE m.midx = {0}", _masterIndex);

            // The loaded table replaces the empty one. A null result leaves m_dtTableMst null, and
            // every later call that checks it then fails.
            m_dtTableMst = m_db.GetDataTable(strQuery.ToString(), true, true);
            if (m_dtTableMst == null || m_dtTableMst.Rows.Count == 0)
                return false;

            m_dtRowMst = m_dtTableMst.Rows[0];
            m_MasterIndex = _masterIndex;

            return true;
        }

        /// <summary>
        /// 전표 헤더 수정(전표일자, 사무소는 수정 가능함)
        /// </summary>
        /// <param name="_date"></param>
        /// <param name="_ocode"></param>
        /// <returns></returns>
        public bool UpdateMaster(DateTime _date, int _ocode)
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1)
                return false;

            TableBase.ChangedAssign(m_dtRowMst, "dealdate", _date);
            TableBase.ChangedAssign(m_dtRowMst, "ocode", _ocode);

            // Nothing changed, so this returns success without a database write and leaves
            // data_updater alone.
            if (m_dtRowMst.RowState != DataRowState.Modified)
                return true;

            TableBase.ChangedAssign(m_dtRowMst, "data_updater", 0);

            if (!m_dbMst.IsValidInput(TableBase.SaveMode.EDIT, m_dtRowMst))
                return false;

            // UpdateRow does not renumber dealseq or dealnum after a date change.
            // UpdateField("dealdate") does.
            return m_dbMst.UpdateRow(m_dtRowMst, true);
        }

        /// <summary>
        /// 전표 마스터/디테일 데이터 읽어들임(메모리 테이블)
        /// </summary>
        /// <param name="_masterIndex">전표 인덱스(midx)</param>
        /// <returns>-1 : 전표 데이터 없음, 0 이상 : 디테일 개수 반환</returns>
        public int LoadAccountBook(int _masterIndex)
        {
            if (!this.LoadMaster(_masterIndex))
                return -1;

            StringBuilder strQuery = new StringBuilder();

            strQuery.Append("SELECT d.*");
            strQuery.Append(" FROM accountbook_d d");
            strQuery.AppendFormat(" WHERE d.midx = {0}", _masterIndex);
            // Ordering by seq makes row indexes follow seq order, which DeleteDetail and
            // UpdateDetail index into.
            strQuery.Append(" ORDER BY d.seq");

            m_dtTableDet = m_db.GetDataTable(strQuery.ToString(), true, true);

            return m_dtTableDet == null ? -1 : m_dtTableDet.Rows.Count;
        }

        /// <summary>
        /// 선택한 디테일 라인 수정
        /// </summary>
        /// <param name="_rowIndex"></param>
        /// <param name="_acntSlipType"></param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount"></param>
        /// <param name="_briefNo"></param>
        /// <param name="_briefCont"></param>
        /// <param name="_acntCustomerCode"></param>
        /// <returns>수정에 실패했더라도, 해당 라인이 제거되지는 않음</returns>
        public bool UpdateDetail(int _rowIndex, AccountBookType _acntSlipType, string _accountCode, double _amount,
                                    sbyte _briefNo, string _briefCont, string _acntCustomerCode)
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1)
                return false;

            // An index past the end adds a new detail with creator 0. It returns true only if a
            // seq came back.
            if (_rowIndex >= m_dtTableDet.Rows.Count)
                return this.AddDetail(_acntSlipType, _accountCode, _amount, _briefNo, _briefCont, _acntCustomerCode) > 0;

            DataRow dr = m_dtTableDet.Rows[_rowIndex];

            TableBase.ChangedAssign(dr, "slip_type", (sbyte)_acntSlipType);
            TableBase.ChangedAssign(dr, "account_code", _accountCode);
            // A blank customer code clears the stored one.
            if (!string.IsNullOrWhiteSpace(_acntCustomerCode))
                TableBase.ChangedAssign(dr, "ac_ccode", _acntCustomerCode);
            else
                TableBase.ChangedAssign(dr, "ac_ccode", System.DBNull.Value);
            // brief_no is written even when it is 0. In that case brief_cont takes _briefCont as
            // given, with null becoming DBNull.
            TableBase.ChangedAssign(dr, "brief_no", _briefNo);
            if (_briefNo > 0)
                TableBase.ChangedAssign(dr, "brief_cont", AccountBriefsTable.GetBriefCont(_accountCode, _acntSlipType, _briefNo, m_db));
            else
                TableBase.ChangedAssign(dr, "brief_cont", _briefCont);

            if (this.GetAcntDrCr(_acntSlipType) == AccountDrCrType.Debit)
            {
                TableBase.ChangedAssign(dr, "dr_amt", _amount);
                // The other side is cleared, so switching between debit and credit leaves no stale
                // amount.
                TableBase.ChangedAssign(dr, "cr_amt", DBNull.Value);
            }
            else
            {
                TableBase.ChangedAssign(dr, "dr_amt", DBNull.Value);
                TableBase.ChangedAssign(dr, "cr_amt", _amount);
            }

            if (dr.RowState != DataRowState.Modified)
                return true;

            TableBase.ChangedAssign(dr, "data_updater", 0);

            if (!m_dbDet.IsValidInput(TableBase.SaveMode.EDIT, dr))
                return false;

            return m_dbDet.UpdateRow(dr, m_dtRowMst, true, DataInputPath.NONE);
        }

        /// <summary>
        /// 디테일 데이터에서 마지막 seq 반환
        /// </summary>
        /// <returns>디테일 데이터가 없으면 -1, 있으면 seq MAX값 반환</returns>
        private int GetLastDetailSeq()
        {
            if (m_dtTableDet.Rows.Count == 0)
                return -1;

            // Compute returns object, and the cast needs seq to be an Int32 column.
            return (int)m_dtTableDet.Compute("MAX(seq)", string.Empty);
        }

        /// <summary>
        /// 대변/차변 구분
        /// </summary>
        /// <param name="_acntBookType"></param>
        /// <returns></returns>
        private AccountDrCrType GetAcntDrCr(AccountBookType _acntBookType)
        {
            switch (_acntBookType)
            {
                case AccountBookType.DepositSlip:
                case AccountBookType.Credit:
                case AccountBookType.CloseCr:
                    return AccountDrCrType.Credit;

                // Any other type, including undefined values, counts as debit.
                default:
                    return AccountDrCrType.Debit;
            }
        }
        
    }
}
