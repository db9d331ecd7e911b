-- The web database (SQL Server in production), in PostgreSQL's dialect: the tables and columns
-- that the project's SQL uses.
CREATE TABLE IF NOT EXISTS sysGroup (
  Group_ID varchar(20) PRIMARY KEY,
  Parent_Group_ID varchar(20),
  Name varchar(50)
);
CREATE TABLE IF NOT EXISTS sysUser (
  ID varchar(20) PRIMARY KEY,
  Acunt varchar(20) NOT NULL UNIQUE,
  Password varchar(100) NOT NULL,
  Name varchar(50),
  Group_ID varchar(20),
  On_Work_Flag boolean NOT NULL DEFAULT true,
  Track_Flag boolean NOT NULL DEFAULT false
);
CREATE TABLE IF NOT EXISTS MenuM (
  Function_ID varchar(20) PRIMARY KEY,
  Parent_ID varchar(20),
  Name varchar(50),
  Pic_Path varchar(200),
  Seq int,
  Path varchar(200)
);
CREATE TABLE IF NOT EXISTS PermissionM (
  Control_ID varchar(20) NOT NULL,
  Function_ID varchar(20) NOT NULL,
  PRIMARY KEY (Control_ID, Function_ID)
);
CREATE TABLE IF NOT EXISTS sysConfig (
  Name varchar(50) PRIMARY KEY,
  Value varchar(200)
);
CREATE TABLE IF NOT EXISTS sysUserTrack (
  User_ID varchar(20),
  Track_Time timestamp,
  Action varchar(400)
);
CREATE TABLE IF NOT EXISTS sysLog (
  Program varchar(100),
  Message text,
  Log_Time timestamp
);
CREATE TABLE IF NOT EXISTS pur_rec_mst (
  rec_nbr varchar(20) PRIMARY KEY,
  kind varchar(4),
  posted_flag varchar(1),
  erp_rec_nbr varchar(20),
  keyin_date timestamp,
  vendor_id varchar(20),
  vendor_name varchar(60),
  modifier varchar(20),
  modify_date timestamp
);
CREATE TABLE IF NOT EXISTS sub_recm (
  rec_nbr varchar(20) PRIMARY KEY,
  kind varchar(4),
  posted_flag varchar(1),
  erp_rec_nbr varchar(20),
  keyin_date timestamp,
  vendor_id varchar(20),
  vendor_name varchar(60),
  modifier varchar(20),
  modify_date timestamp
);
CREATE TABLE IF NOT EXISTS inv_trans_mst (
  web_nbr varchar(20) PRIMARY KEY,
  kind varchar(4),
  posted_flag varchar(1),
  erp_rec_nbr varchar(20)
);
