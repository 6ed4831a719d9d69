-- The SQL Server stand-in's database NEOE, in PostgreSQL's dialect: schema neoe (on the search path, so that
-- NEOE.MA_EXC and MA_EXC both resolve), the tables the library reads and writes, and the document number procedure.
CREATE SCHEMA neoe;
SET search_path = neoe;

CREATE TABLE MA_EXC (CD_COMPANY text, EXC_TITLE text, CD_EXC text, ID_INSERT text, DTS_INSERT text, ID_UPDATE text, DTS_UPDATE text,
    PRIMARY KEY (CD_COMPANY, EXC_TITLE));
CREATE TABLE MA_EXC_MENU (CD_COMPANY text, ID_MENU text, CD_TITLE text, CD_EXC text, PRIMARY KEY (CD_COMPANY, ID_MENU, CD_TITLE));
CREATE TABLE MA_N_BASEMENU (ID_MENU text PRIMARY KEY, NM_KR text, NM_US text, NM_CH text);
CREATE TABLE MA_CN_SIGN (CD_COMPANY text, NO_EMP text, SIGN_HR text, SIGN_FI text, SIGN_MM text, SIGN_SA text, PRIMARY KEY (CD_COMPANY, NO_EMP));

-- the document numbers given, with the employee who asked
CREATE TABLE MA_CN_SIGN_DOCUNO (CD_COMPANY text, ID_PAGE text, DT_DOCU text, NO_SEQ integer, NO_EMP text, NO_DOCU text,
    PRIMARY KEY (CD_COMPANY, ID_PAGE, DT_DOCU, NO_SEQ));

-- the next document number for the company, page and day: <page>-<yyyyMMdd>-<NNN>
CREATE PROCEDURE UP_MA_CN_SIGN_GET_DOCUNO (P_CD_COMPANY text, P_ID_PAGE text, P_DT_DOCU text, P_NO_EMP text, INOUT P_NO_DOCU text)
LANGUAGE plpgsql AS $$
DECLARE
    seq integer;
BEGIN
    SELECT COALESCE(MAX(NO_SEQ), 0) + 1 INTO seq FROM MA_CN_SIGN_DOCUNO
     WHERE CD_COMPANY = P_CD_COMPANY AND ID_PAGE = P_ID_PAGE AND DT_DOCU = P_DT_DOCU;
    P_NO_DOCU := P_ID_PAGE || '-' || P_DT_DOCU || '-' || lpad(seq::text, 3, '0');
    INSERT INTO MA_CN_SIGN_DOCUNO VALUES (P_CD_COMPANY, P_ID_PAGE, P_DT_DOCU, seq, P_NO_EMP, P_NO_DOCU);
END $$;
