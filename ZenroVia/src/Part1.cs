using System;
using System.Net;
using System.IO;
using System.Text;
using System.Reflection;
using MjLib.DB;
using System.Data;

namespace ZenroVia
{
    class NetUtil
    {
        public static string GetWebPostResult(string _url, string _postdata, System.Text.Encoding _writeEncode, System.Text.Encoding _readEncode, bool _isShowMessageBox = true)
        {
            string strRes = string.Empty;

            try
            {
                byte[] sendData = _writeEncode.GetBytes(_postdata);

                WebRequest webRequest = WebRequest.Create(_url);
                webRequest.Method = "POST";
                webRequest.ContentType = @"application/x-www-form-urlencoded";
                webRequest.ContentLength = sendData.Length;
                Stream streamOut = webRequest.GetRequestStream();
                streamOut.Write(sendData, 0, sendData.Length);
                streamOut.Close();
                // Get response
                WebResponse webResponse = webRequest.GetResponse();
                Stream streamIn = webResponse.GetResponseStream();
                StreamReader iostreamIn = new StreamReader(streamIn, _readEncode);

                strRes = iostreamIn.ReadToEnd();

                iostreamIn.Close();
                streamIn.Close();
                webResponse.Close();
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, _isShowMessageBox, "");
                return string.Empty;

            }

            return strRes;
        }

        /// <summary>
        ///  인증 결과에서 필요한 응답을 받아옵니다.
        /// </summary>
        /// <param name="resultAllText">인증서버에서 받아온 전체 메세지</param>
        /// <param name="skey">받아오고자하는 응답문의 키값</param>
        /// <returns>인증 서버가 응답한 skey의 값</returns>
        public static string WebResultParseData(string resultAllText, string skey)
        {
            string skeyValue = string.Format(";{0}=", skey);

            int jajuminio1_1 = resultAllText.IndexOf(skeyValue);

            if (jajuminio1_1 == -1)
            {
                return string.Empty;
            }

            jajuminio1_1 += skey.Length + 2;

            if (jajuminio1_1 >= resultAllText.Length)
            {
                return string.Empty;
            }

            // ';'를 찾는다
            int jajuminio2 = resultAllText.IndexOf(";", jajuminio1_1);

            // 못찾았으면 맨끝으로~
            if (jajuminio2 == -1)
            {
                jajuminio2 = resultAllText.Length;
            }

            // 시작과 끝이 같으면 값이 없는 거니까.... 없는 거다~
            if (jajuminio1_1 == jajuminio2)
            {
                return string.Empty;
            }
            return resultAllText.Substring(jajuminio1_1, jajuminio2 - jajuminio1_1);
        }
    }

    class LogFile
    {
        string filepath;
        string succpath;
        string exceptionfilepath;

        public LogFile()
        {            
            Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();

            if (!Directory.Exists(Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS");
            }
            this.filepath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + DateTime.Now.ToString("_yyyyMMdd") + ".log";
            this.exceptionfilepath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + "_Exception.log";
            this.succpath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + DateTime.Now.ToString("_yyyyMMdd") + "_Succ.log";
        }

        public LogFile(string filepath)
        {
            this.filepath = filepath;
        }

        public void WriteLine(string msg)
        {
            try
            {
                File.AppendAllText(this.filepath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Console 로그 기록 
        /// </summary>
        /// <param name="msg"></param>
        public void WriteLineConsole(string msg)
        {
            if (msg.Length > 0)
            {
                msg = "- " + msg;
            }
            Console.WriteLine(msg);
            this.WriteLine(msg);
        }

        public void WriteLineConsole(string format, params object[] args)
        {
            if (format.Length > 0)
            {
                format = "- " + format;
            }
            Console.WriteLine(string.Format(format, args));
        }
            
        /// <summary>
        /// 예외 로그 기록 
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="exMessage"></param>
        public void WriteLineExceptionError(string msg,  string exMessage)
        {
            try
            {
                File.AppendAllText(this.exceptionfilepath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine + exMessage + Environment.NewLine);
            }
            catch (Exception) { }
        }

        public void WriteLineSucc(string msg)
        {
            try
            {
                File.AppendAllText(this.succpath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch (Exception) { }
        }

        public void LogFileExits()
        {
            if (!File.Exists(filepath))
            {
                this.WriteLine("");
                this.WriteLine("[NOMOAL MONITORING]");
                this.WriteLine("");
            }
        }
        
    }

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
            if (!m_dbMst.InsertRow(m_dtRowMst, true))
                return -1;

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
            int detailSeq = this.GetLastDetailSeq() + 2; // 1회에 2라인씩 건너 띄면서 등록하므로,

            DataRow dr = m_dbDet.GetNewRow(m_dtTableDet);

            dr["midx"] = m_MasterIndex;
            dr["seq"] = detailSeq;
            dr["slip_type"] = (sbyte)_acntSlipType;
            dr["account_code"] = _accountCode;

            // 적요는 DB에서 조회합니다.
            if (!string.IsNullOrWhiteSpace(_acntCustomerCode)) dr["ac_ccode"] = _acntCustomerCode;
            if (_briefNo > 0)
            {
                dr["brief_no"] = _briefNo;
                dr["brief_cont"] = AccountBriefsTable.GetBriefCont(_accountCode, _acntSlipType, _briefNo, m_db);
            }
            else if (!string.IsNullOrWhiteSpace(_briefCont))
            {
                dr["brief_cont"] = _briefCont;
            }

            if (this.GetAcntDrCr(_acntSlipType) == AccountDrCrType.Debit)
                dr["dr_amt"] = _amount;
            else
                dr["cr_amt"] = _amount;

            if (!string.IsNullOrWhiteSpace(_billNoteCode)) dr["billnote_code"] = _billNoteCode;

            dr["data_creator"] = _dataCreator;
            dr["data_updater"] = _dataCreator;

            if (!m_dbDet.IsValidInput(TableBase.SaveMode.ADDNEW, dr))
                return -1;

            if (!m_dbDet.InsertRow(dr, m_dtRowMst, true, false))
                return -1;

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

            if (_rowIndex >= m_dtTableDet.Rows.Count)
                return true; // 존재하지 않으면, 성공으로 스킵

            bool result = m_dbDet.DeleteRow(this.m_MasterIndex.ToString(), m_dtTableDet.Rows[_rowIndex]["seq"].ToString(), false);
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
            strQuery.AppendFormat(" WHERE m.midx = {0}", _masterIndex);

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

            if (m_dtRowMst.RowState != DataRowState.Modified)
                return true;

            TableBase.ChangedAssign(m_dtRowMst, "data_updater", 0);

            if (!m_dbMst.IsValidInput(TableBase.SaveMode.EDIT, m_dtRowMst))
                return false;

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

            if (_rowIndex >= m_dtTableDet.Rows.Count)
                return this.AddDetail(_acntSlipType, _accountCode, _amount, _briefNo, _briefCont, _acntCustomerCode) > 0;

            DataRow dr = m_dtTableDet.Rows[_rowIndex];

            TableBase.ChangedAssign(dr, "slip_type", (sbyte)_acntSlipType);
            TableBase.ChangedAssign(dr, "account_code", _accountCode);
            if (!string.IsNullOrWhiteSpace(_acntCustomerCode))
                TableBase.ChangedAssign(dr, "ac_ccode", _acntCustomerCode);
            else
                TableBase.ChangedAssign(dr, "ac_ccode", System.DBNull.Value);
            TableBase.ChangedAssign(dr, "brief_no", _briefNo);
            if (_briefNo > 0)
                TableBase.ChangedAssign(dr, "brief_cont", AccountBriefsTable.GetBriefCont(_accountCode, _acntSlipType, _briefNo, m_db));
            else
                TableBase.ChangedAssign(dr, "brief_cont", _briefCont);

            if (this.GetAcntDrCr(_acntSlipType) == AccountDrCrType.Debit)
            {
                TableBase.ChangedAssign(dr, "dr_amt", _amount);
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

                default:
                    return AccountDrCrType.Debit;
            }
        }
        
    }



    /// <summary>
    /// 정비리스트에
    /// </summary>
    class RepairListTable
    {
        public enum RepairType { SaleDayPcnt = 4 } // 일자별 재계산(cale_date 기록) 유형

        public static int InsertList(MjLib.DB.Database _db, int _iType, int _iKey , string _sDate = "", bool _bComPulsion = false)
        {
            string strQuery = string.Empty;
            int iCode = -1;
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
            
            if (Program.G_OptRepairCollectYn == false && _bComPulsion == false)
            {
                return iCode;
            }

            //고객 일 경우
            if (_iType == 4)
            {
                string sCode = string.Empty;
                string sCaleDate = string.Empty;
                DataTable tbl = null;
                
                strQuery = "";
                strQuery = "SELECT a.code";
                strQuery += ", IFNULL(a.cale_date,'') as cale_date";
                strQuery += " FROM repairlist AS a WHERE";
                strQuery += " a.repair_state = 0";
                strQuery += " AND a.repair_type = " + _iType.ToString();
                strQuery += " AND a.key_code  = '" + _iKey.ToString() + "'";
                tbl = _db.GetDataTable(strQuery, true, true);

                if (tbl != null)
                {
                    if (tbl.Rows.Count > 0)
                    {
                        sCode = tbl.Rows[0]["code"].ToString();
                        sCaleDate = tbl.Rows[0]["cale_date"].ToString();
                        
                        if (sCaleDate == "")
                        {
                            //날짜 갱신
                            strQuery = "";
                            strQuery = "UPDATE repairlist SET";
                            strQuery = strQuery + " cale_date = '" + EscapeSqlLiteral(_sDate) + "'";

                            if (_bComPulsion == true)
                            {
                                //강제 수수금일 경우 재검색 우선순위를 제일 먼저로 처리 하기 위해 data_created를 아무값이나 넣는다.
                                strQuery += " , data_created = '1000-01-01 01:01:01'";
                            }
                            
                            strQuery += " Where";
                            strQuery = strQuery + " code = " + sCode;
                            _db.ExecuteNonQuerySilent(strQuery);
                        }
                        else
                        {
                            if(System.DateTime.Compare(System.Convert.ToDateTime(_sDate),System.Convert.ToDateTime(sCaleDate)) < 0 )
                            {
                                //날짜 갱신
                                strQuery = "";
                                strQuery = "UPDATE repairlist SET";
                                strQuery = strQuery + " cale_date = '" + EscapeSqlLiteral(_sDate) + "'";

                                if (_bComPulsion == true)
                                {
                                    //강제 수수금일 경우 재검색 우선순위를 제일 먼저로 처리 하기 위해 data_created를 아무값이나 넣는다.
                                    strQuery += " , data_created = '1000-01-01 01:01:01'";
                                }

                                strQuery += " Where";
                                strQuery = strQuery + " code = " + sCode;
                                _db.ExecuteNonQuerySilent(strQuery);
                            }
                        }
                        
                        iCode = Int32.Parse(sCode);
                    }
                    else
                    {
                        sbQuery = new System.Text.StringBuilder();
                        sbQuery = new System.Text.StringBuilder();

                        strQuery = string.Format("INSERT INTO {0}(key_code, repair_type, cale_date, data_created) VALUES (", "repairlist");
                        _db.InsertAppendA(sbQuery, _iKey);
                        _db.InsertAppendN(sbQuery, _iType);
                        _db.InsertAppendA(sbQuery, _sDate);
                        
                        if (_bComPulsion == true)
                        {
                            _db.InsertAppendN(sbQuery, "'1000-01-01 01:01:01'");
                        }
                        else
                        {
                            _db.InsertAppendN(sbQuery, "NOW()");
                        }

                        sbQuery.Append(")");

                        strQuery += sbQuery.ToString();

                        if (_db.ExecuteNonQuerySilent(strQuery) > 0)
                        {
                            iCode = _db.GetLastInsertID();
                        }
                    }
                }

            }
            else
            {
                strQuery = "";
                strQuery = "SELECT COUNT(*) AS cnt";
                strQuery += " FROM repairlist AS a";
                strQuery += " WHERE";
                strQuery += " a.repair_state = 0 ";
                strQuery = strQuery + " AND a.repair_type = " + _iType.ToString();
                strQuery = strQuery + " AND a.key_code  = '" + _iKey.ToString() + "'";

                if (Int32.Parse(_db.ExecuteScalar(strQuery,false).ToString()) != 0)
                    return iCode;

                sbQuery = new System.Text.StringBuilder();
                sbQuery = new System.Text.StringBuilder();

                strQuery = string.Format("INSERT INTO {0}(key_code, repair_type, data_created) VALUES (", "repairlist");
                _db.InsertAppendA(sbQuery, _iKey);
                _db.InsertAppendN(sbQuery, _iType);
                _db.InsertAppendN(sbQuery, "NOW()");
                sbQuery.Append(")");

                strQuery += sbQuery.ToString();

                if (_db.ExecuteNonQuerySilent(strQuery) > 0)
                {
                    iCode = _db.GetLastInsertID();
                }
            }

            return iCode;
        }
        
        public static void DeleteList( MjLib.DB.Database _db,int _iCode)
        {
            string strQuery = string.Empty;
            
            strQuery = "DELETE FROM repairlist WHERE code = " + _iCode.ToString();
            _db.ExecuteNonQuerySilent(strQuery);
        }

        private static string EscapeSqlLiteral(string _value)
        {
            if (_value == null)
                return _value;

            return _value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public static double LastValue(int _iCust, BizMode _biz_mode)
        {
            string strQuery = string.Empty;
            string sLandDate = string.Empty;
            double dbCurBaln = 0;
            double dbBefBaln = 0;
            double dbReaRealBaln = 0;
            DataTable tblCust = null;

            strQuery = "";
            strQuery = strQuery + "SELECT a.bef_date ";

            if(_biz_mode == BizMode.Buy)
            {
                strQuery = strQuery + " ,a.cur_arrear as cur_baln, a.bef_arrear as  bef_baln";
            }
            else
            {
                strQuery = strQuery + " ,a.cur_recvbl as cur_baln, a.bef_recvbl as  bef_baln";
            }

            strQuery = strQuery + " FROM customers AS a";
            strQuery = strQuery + " WHERE";
            strQuery = strQuery + " a.code = " + _iCust.ToString();

            tblCust = GVar.Db.GetDataTable(strQuery, true, true);

            if (tblCust == null)
            {
                //리얼잔고를 구한다.
                dbReaRealBaln = RealBaln(_iCust, _biz_mode);
            }
            else
            {
                if (tblCust.Rows.Count == 0)
                {
                    //리얼잔고를 구한다.
                    dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                }
                else
                {
                    if (Program.G_OptRealBalanceYn == true)
                    {
                        //금액 얻기
                        dbCurBaln = double.Parse(tblCust.Rows[0]["cur_baln"].ToString());
                        dbBefBaln = double.Parse(tblCust.Rows[0]["bef_baln"].ToString());

                        //날짜 얻기
                        if (tblCust.Rows[0]["bef_date"].ToString() != "")
                        {
                            sLandDate = string.Format("{0:yyyy-MM-dd}", tblCust.Rows[0]["bef_date"]);
                        }

                        if (sLandDate == "")
                        {
                            //리얼잔고를 구한다.
                            dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                        }
                        else
                        {
                            dbReaRealBaln = dbBefBaln + RealBaln(_iCust, _biz_mode, sLandDate);

                            if (dbCurBaln != dbReaRealBaln)
                            {
                                dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                                InsertList(GVar.Db, 3, _iCust);
                            }
                        }
                    }
                    else
                    {
                        dbReaRealBaln = double.Parse(tblCust.Rows[0]["cur_baln"].ToString());
                    }
                }
            }

            return dbReaRealBaln;
        }

        //고객의 리얼 잔고를 구한다.
        public static double RealBaln(int _iCust, BizMode _biz_mode, string _BefDate = "")
        {
            double dbAnserValue = 0;
            string sBeginDate, sBeginMonth, sQuery;

            string sBuyKey = String.Empty;
            string sBuyDetail = String.Empty;
            string sPayKey = String.Empty;
            string sBeginKey = string.Empty;
            string sBalnKey = String.Empty;
            DataTable tblBeginCust, tblMonthCust;

            sBeginMonth = GetLastBeginMonth(GVar.Db, DateTime.MinValue);

            if (sBeginMonth != "0000-00")
            {
                sBeginDate = sBeginMonth + "-01";
            }
            else
            {
                sBeginDate = "0000-00-00";
            }

            if (_biz_mode == BizMode.Buy)
            {
                sBuyKey = "buy_m";
                sBuyDetail = "buy_d";
                sPayKey = "payment";
                sBeginKey = "begin_arrear";
                sBalnKey = "cur_arrear";
            }
            else
            {
                sBuyKey = "sale_m";
                sBuyDetail = "sale_d";
                sPayKey = "receive";
                sBeginKey = "begin_recvbl";
                sBalnKey = "cur_recvbl";
            }

            sQuery = "SELECT ";
            sQuery = sQuery + " c.code, c.code1, c.comp_name, b." + sBeginKey + ", c." + sBalnKey;

            sQuery = sQuery + " FROM";
            sQuery = sQuery + " customers AS c";

            sQuery = sQuery + " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode AND b.yyyymm = " + sBeginMonth.Replace("-", "") + ")";

            sQuery = sQuery + " WHERE (c.biztype = " + ((int)BizMode.Both).ToString() + " OR c.biztype = " + ((int)_biz_mode).ToString() + ")";
            sQuery = sQuery + " AND c.code = " + _iCust.ToString();

            sQuery = sQuery + " ORDER BY c.code";

            tblBeginCust = GVar.Db.GetDataTable(sQuery, true, true);

            if (tblBeginCust == null || tblBeginCust.Rows.Count == 0)
                return 0;

            sQuery = "SELECT m.ccode, SUM(d.tot_amt) AS sumval FROM " + sBuyKey + " AS m";
            sQuery = sQuery + " INNER JOIN " + sBuyDetail + " AS d ON (m.midx = d.midx)";
            sQuery = sQuery + " WHERE d.tot_amt <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND m.dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND m.dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND m.ccode = " + _iCust.ToString();
            sQuery = sQuery + " GROUP BY m.ccode";

            sQuery = sQuery + " UNION ALL";

            sQuery = sQuery + " SELECT ccode, SUM(amount + dc + usepoint) * -1 AS sumval FROM " + sPayKey;
            sQuery = sQuery + " WHERE amount + dc + usepoint <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND ccode = " + _iCust.ToString();
            sQuery = sQuery + " GROUP BY ccode";

            tblMonthCust = GVar.Db.GetDataTable(sQuery, true, true);

            foreach (DataRow dr in tblBeginCust.Rows)
            {
                decimal decBeginValue;

                if (_BefDate == "")
                {
                    decBeginValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(dr[sBeginKey].ToString()), 5));
                }
                else
                {
                    decBeginValue = System.Convert.ToDecimal(0);
                }

                if (tblMonthCust != null && tblMonthCust.Rows.Count > 0)
                {
                    foreach (DataRow drSum in tblMonthCust.Select(" ccode = " + dr["code"].ToString()))
                    {
                        decimal decSumValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(drSum["sumval"].ToString()), 5));
                        decBeginValue = decBeginValue + decSumValue;
                    }
                }

                dbAnserValue = System.Convert.ToDouble(decBeginValue);
            }

            return dbAnserValue;
        }

        //영업소 리얼 잔고.
        public static double OfficeRealBaln(int _iOffice, BizMode _biz_mode, string _BefDate = "")
        {
            double dbAnserValue = 0;
            string sBeginDate, sBeginMonth, sQuery;

            string sBuyKey = String.Empty;
            string sBuyDetail = String.Empty;
            string sPayKey = String.Empty;
            string sBeginKey = string.Empty;
            string sBalnKey = String.Empty;
            DataTable tblBeginCust, tblMonthCust;

            sBeginMonth = GetLastBeginMonth(GVar.Db, DateTime.MinValue);

            if (sBeginMonth != "0000-00")
            {
                sBeginDate = sBeginMonth + "-01";
            }
            else
            {
                sBeginDate = "0000-00-00";
            }

            if (_biz_mode == BizMode.Buy)
            {
                sBuyKey = "buy_m";
                sBuyDetail = "buy_d";
                sPayKey = "payment";
                sBeginKey = "begin_arrear";
                sBalnKey = "cur_arrear";
            }
            else
            {
                sBuyKey = "sale_m";
                sBuyDetail = "sale_d";
                sPayKey = "receive";
                sBeginKey = "begin_recvbl";
                sBalnKey = "cur_recvbl";
            }

            sQuery = "SELECT ";
            sQuery = sQuery + " c.code, c.code1, c.comp_name, b." + sBeginKey + ", c." + sBalnKey;

            sQuery = sQuery + " FROM";
            sQuery = sQuery + " customers AS c";

            sQuery = sQuery + " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode AND b.yyyymm = " + sBeginMonth.Replace("-", "") + ")";

            sQuery = sQuery + " WHERE (c.biztype = " + ((int)BizMode.Both).ToString() + " OR c.biztype = " + ((int)_biz_mode).ToString() + ")";
            sQuery = sQuery + " AND c.ocode = " + _iOffice.ToString();

            sQuery = sQuery + " ORDER BY c.code";

            tblBeginCust = GVar.Db.GetDataTable(sQuery, true, true);

            if (tblBeginCust == null || tblBeginCust.Rows.Count == 0)
                return 0;

            sQuery = "SELECT m.ccode, SUM(d.tot_amt) AS sumval FROM " + sBuyKey + " AS m";
            sQuery = sQuery + " INNER JOIN " + sBuyDetail + " AS d ON (m.midx = d.midx)";
            sQuery = sQuery + " WHERE d.tot_amt <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND m.dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND m.dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND m.ocode = " + _iOffice.ToString();
            sQuery = sQuery + " GROUP BY m.ccode";

            sQuery = sQuery + " UNION ALL";

            sQuery = sQuery + " SELECT ccode, SUM(amount + dc + usepoint) * -1 AS sumval FROM " + sPayKey;
            sQuery = sQuery + " WHERE amount + dc + usepoint <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND ocode = " + _iOffice.ToString();
            sQuery = sQuery + " GROUP BY ccode";

            tblMonthCust = GVar.Db.GetDataTable(sQuery, true, true);

            foreach (DataRow dr in tblBeginCust.Rows)
            {
                decimal decBeginValue;

                if (_BefDate == "")
                {
                    decBeginValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(dr[sBeginKey].ToString()), 5));
                }
                else
                {
                    decBeginValue = System.Convert.ToDecimal(0);
                }

                if (tblMonthCust != null && tblMonthCust.Rows.Count > 0)
                {
                    foreach (DataRow drSum in tblMonthCust.Select(" ccode = " + dr["code"].ToString()))
                    {
                        decimal decSumValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(drSum["sumval"].ToString()), 5));
                        decBeginValue = decBeginValue + decSumValue;
                    }
                }

                dbAnserValue = dbAnserValue + System.Convert.ToDouble(decBeginValue);
            }

            return dbAnserValue;
        }
    
        /// <summary>
        /// 기초월을 구한다.
        /// </summary>
        /// <returns></returns>
        public static string GetLastBeginMonth(MjLib.DB.Database _db, DateTime _destDate )
        {
            if (Program.G_LastBeginMonth == "000000")
            {
                return "0000-00";
            }

            int nDestDate = int.Parse(_destDate.ToString("yyyyMM"));

            if (_destDate == DateTime.MinValue || nDestDate > int.Parse(Program.G_LastBeginMonth))
                return string.Format("{0}-{1}", Program.G_LastBeginMonth.Substring(0, 4), Program.G_LastBeginMonth.Substring(4, 2));

            string strQuery = string.Format("SELECT MAX(yyyymm) FROM customer_begin_balance WHERE yyyymm <= {0}", nDestDate);

            string strYYYYMM = _db.ExecuteScalar(strQuery, false);

            if (strYYYYMM == string.Empty || strYYYYMM == "0")
                strYYYYMM = "0000-00";
            else
                strYYYYMM = strYYYYMM.Insert(4, "-");

            return strYYYYMM;
        }
    }
}
