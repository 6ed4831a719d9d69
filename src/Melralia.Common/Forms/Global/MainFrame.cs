using System.Windows.Forms;

namespace Melralia.Common.Forms.Global
{
    #region ■ MainFrame Class ■

    /// <summary>
    /// ERP 메인 프레임 : 로그인 정보와 메시지 표시
    /// </summary>
    public class MainFrame
    {
        /// <summary>
        /// 로그인 정보 : 호출하는 프로그램이 로그인 후 설정
        /// </summary>
        public static LoginInfo LoginInfo { get; set; }

        #region ◐ ShowMessage : 메시지 표시
        /// <param name="message">메시지</param>
        /// <param name="code">메시지 코드</param>
        public static void ShowMessage(string message, string code)
        {
            MessageBox.Show(message);
        }
        #endregion
    }
    #endregion

    #region ■ LoginInfo Class ■

    /// <summary>
    /// 로그인 정보
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// 회사코드
        /// </summary>
        public string CompanyCode { get; set; }
        /// <summary>
        /// 사용자 ID
        /// </summary>
        public string UserID { get; set; }
    }
    #endregion
}
