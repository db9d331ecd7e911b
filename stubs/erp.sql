-- Stand-in (stubs/): the ERP's database (Sybase ASE in production), in PostgreSQL's dialect:
-- the tables and columns that the project's SQL reads there.
CREATE TABLE IF NOT EXISTS naj_bas_action_print (
  user_id varchar(20),
  print_id varchar(20),
  print_def varchar(1),
  print_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS sys_job_log (
  user_id varchar(20),
  win_name varchar(40),
  proc_date timestamp,
  description varchar(400)
);
CREATE TABLE IF NOT EXISTS pc_user_def (
  user_id varchar(20) PRIMARY KEY,
  encrypt_password varchar(100)
);
