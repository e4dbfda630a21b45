-- The tables the service uses; run at every start, creating only what is missing.
CREATE TABLE IF NOT EXISTS corps (
    pk_corp TEXT PRIMARY KEY, fathercode TEXT, corpname TEXT, unitshortname TEXT, industry TEXT,
    legalbodycode TEXT, taxcode TEXT, saleaddr TEXT, postaddr TEXT, phone1 TEXT, createdate TEXT,
    regcapital TEXT, idnumber TEXT, email1 TEXT, memo TEXT, sgn TEXT);
CREATE TABLE IF NOT EXISTS depts (
    DeptCode TEXT PRIMARY KEY, DeptName TEXT, FatherCode TEXT, Director TEXT, Tel TEXT, Fax TEXT,
    Email TEXT, PostCode TEXT, Addr TEXT);
CREATE TABLE IF NOT EXISTS users (
    StaffCode TEXT PRIMARY KEY, UserID TEXT, UserName TEXT, Password TEXT, DeptCode TEXT, Mobile TEXT,
    Station TEXT, Status TEXT, IsLock INTEGER, IsSystem INTEGER);
CREATE TABLE IF NOT EXISTS roles (roleid TEXT PRIMARY KEY, rolename TEXT);
CREATE TABLE IF NOT EXISTS userroles (StaffCode TEXT, roleid TEXT, PRIMARY KEY (StaffCode, roleid));
CREATE TABLE IF NOT EXISTS roleprintfiles (roleid TEXT, printfile TEXT);
CREATE TABLE IF NOT EXISTS rolemsgtypes (roleid TEXT, msgtype TEXT);
CREATE TABLE IF NOT EXISTS rolefuncs (roleid TEXT, funccode TEXT);
CREATE TABLE IF NOT EXISTS license (licenseid TEXT PRIMARY KEY, licensecode TEXT);
CREATE TABLE IF NOT EXISTS settletype (csscode TEXT PRIMARY KEY, cssname TEXT);
CREATE TABLE IF NOT EXISTS code (ccode TEXT PRIMARY KEY, cname TEXT, filepath TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_operstate (scode TEXT PRIMARY KEY, sname TEXT, fathercode TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_model (autoid INTEGER PRIMARY KEY AUTOINCREMENT, scode TEXT, mname TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_direction (autoid INTEGER PRIMARY KEY AUTOINCREMENT, direction TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_project (
    pcode TEXT PRIMARY KEY, pname TEXT, fathercode TEXT, psgn TEXT, flag TEXT, paddress TEXT, pclass TEXT,
    pdevcom TEXT, ptype TEXT, memo TEXT, url TEXT, cltemccode TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_owner (ownerid TEXT PRIMARY KEY, ownername TEXT, firsttel TEXT, contractperson TEXT, flag TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_ownerhouse (autoid INTEGER PRIMARY KEY AUTOINCREMENT, ownerid TEXT, hcode TEXT, hname TEXT, flag TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_wechatbind (WechatOpenID TEXT PRIMARY KEY, ownerid TEXT, Phone TEXT, Type TEXT);
CREATE TABLE IF NOT EXISTS fdc_pm_payment (autoid INTEGER PRIMARY KEY AUTOINCREMENT, ownerid TEXT, hcode TEXT, paydate TEXT, amount NUMERIC);
CREATE TABLE IF NOT EXISTS maxbillcode (billtype TEXT, prefix TEXT, maxcode INTEGER, PRIMARY KEY (billtype, prefix));

-- The system account: user admin, password admin in the DES form UserController compares with.
INSERT INTO users (StaffCode, UserID, UserName, Password, IsLock, IsSystem)
SELECT '0001', 'admin', '系统管理员', '6nPV1Gl/ptIStGtP9nA7sg==', 0, 1
WHERE NOT EXISTS (SELECT 1 FROM users);
