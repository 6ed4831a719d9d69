namespace Melralia.Common.Repository
{
    #region ■ ClientRepository Class ■

    /// <summary>
    /// 클라이언트 접속 정보 : 호출하는 프로그램이 설정
    /// </summary>
    public class ClientRepository
    {
        /// <summary>
        /// DB 주소
        /// </summary>
        public static string DBAddress { get; set; }
        /// <summary>
        /// DB 포트
        /// </summary>
        public static string DBPort { get; set; }
        /// <summary>
        /// DB 비밀번호
        /// </summary>
        public static string DBPwd { get; set; }
        /// <summary>
        /// DB 호출 방식 (DIRECT : 직접접근)
        /// </summary>
        public static string DatabaseCallType { get; set; }
    }
    #endregion
}
