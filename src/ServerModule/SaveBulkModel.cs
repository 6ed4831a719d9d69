using System;
using System.Data;

namespace Melralia.ERPU.China
{
    /// <summary>
    /// Describes the work for one table. Which arrays are needed depends on the row states present:
    /// InsertTableColumns for added rows, both update arrays for modified rows, and
    /// DeleteTablePKColumns for deleted rows.
    /// </summary>
    public class SaveBulkModel
    {
        /// <summary>
        /// Bulk Copy를 진행할 테이블 명
        /// </summary>
        public String TableName { get; set; }
        /// <summary>
        /// Bulk Copy를 진행할 데이터 테이블
        /// </summary>
        public DataTable SaveDataTable { get; set; }
        /// <summary>
        /// 인서트할 테이블 컬럼명 배열
        /// </summary>
        public String[] InsertTableColumns { get; set; }
        /// <summary>
        /// 수정할 테이블 컬럼명 배열
        /// </summary>
        public String[] UpdateTableColumns { get; set; }
        /// <summary>
        /// 수정할 테이블 PK 컬럼명 배열 : 테이블의 PK 컬럼정보
        /// </summary>
        public String[] UpdateTablePKColumns { get; set; }
        /// <summary>
        /// 삭제할 테이블 PK 컬럼명 배열
        /// </summary>
        public String[] DeleteTablePKColumns { get; set; }
    }

    /// <summary>
    /// An ordered list of models, processed by SaveUseBulk in index order.
    /// </summary>
    public class SaveBulkModelCollection
    {
        private System.Collections.ArrayList _list = null;

        /// <summary>
        /// 벌크작업 리스트 추가
        /// </summary>
        /// <param name="saveBulkModel"></param>
        /// <returns></returns>
        public int Add(SaveBulkModel saveBulkModel)
        {
            // The list is created on the first Add.
            if (_list == null)
                _list = new System.Collections.ArrayList();

            int _index = _list.Add(saveBulkModel);
            // Capacity is trimmed to the count after each Add, so the next Add has to grow the
            // list again.
            _list.TrimToSize();

            return _index;
        }

        /// <summary>
        /// 벌크작업 수행 갯수
        /// </summary>
        public Int32 Count
        {
            // Count is 0 until the first Add.
            get { return _list == null ? 0 : _list.Count; }
        }

        /// <summary>
        /// 벌크작업 리스트
        /// </summary>
        public SaveBulkModel this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw
                        new ArgumentOutOfRangeException("Index", String.Format("{0} 번째 인덱스는 유효한 범위를 벗어났습니다.", index));
                }

                return (SaveBulkModel)_list[index];
            }
            set
            {
                // The setter only replaces an existing slot, so the index must be below Count.
                _list[index] = value;
            }
        }
    }
}
