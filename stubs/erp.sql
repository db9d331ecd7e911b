-- Stand-in (stubs/): the ERP's database (Sybase ASE in production), in PostgreSQL's dialect:
-- the tables and columns that the project's SQL reads there.
CREATE TABLE IF NOT EXISTS naj_bas_action_print (
  user_id varchar(20),
  print_id varchar(20),
  print_def varchar(1),
  print_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS bas_item_master (
  item_no varchar(40),
  item_name varchar(120),
  item_unit varchar(10),
  item_status varchar(1),
  safety_qty numeric,
  item_spk varchar(200),
  lot_ctl varchar(1),
  aux_unit varchar(10)
);
CREATE TABLE IF NOT EXISTS inv_item_balance (
  item_no varchar(40),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_stockroom_balance (
  item_no varchar(40),
  stockroom varchar(10),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_loc_balance (
  item_no varchar(40),
  stockroom varchar(10),
  loc_no varchar(20),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS inv_lot_balance (
  item_no varchar(40),
  stockroom varchar(10),
  lot_nbr varchar(30),
  oh_qty numeric,
  aux_qty numeric,
  onmom_qty numeric,
  onpur_qty numeric,
  onsub_qty numeric,
  iqc_qty numeric,
  allocated_qty numeric,
  demand_qty numeric,
  reserved_qty numeric
);
CREATE TABLE IF NOT EXISTS bas_stockroom (
  stockroom varchar(10),
  stockroom_name varchar(60),
  loc_ctl varchar(1)
);
CREATE TABLE IF NOT EXISTS sub_sof (
  so_nbr varchar(20),
  so_nbr_step varchar(10),
  item_no varchar(40),
  vendor_id varchar(20),
  so_status varchar(2),
  so_required_date timestamp,
  so_qty numeric,
  so_um varchar(10),
  rec_qty numeric,
  iqc_reject_qty numeric,
  rec_reject_qty numeric,
  fin_ware varchar(20),
  lot_nbr varchar(40),
  naj_steel_no varchar(40),
  naj_bar_qty numeric
);
CREATE TABLE IF NOT EXISTS sub_ctl (
  naj_offcut_share_yn varchar(1),
  noissue_inv_yn varchar(1),
  noissue_extend_qty numeric
);
CREATE TABLE IF NOT EXISTS sub_soi (
  so_nbr varchar(20),
  so_nbr_step varchar(10),
  item_no varchar(40),
  so_qty numeric,
  issue_qty numeric,
  pack_item_yn varchar(1)
);
CREATE TABLE IF NOT EXISTS naj_pps_pad (
  bar_code varchar(40),
  finish_yn varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_bom (
  assy_no varchar(40),
  item_no varchar(40),
  qty_per numeric
);
CREATE TABLE IF NOT EXISTS bas_item_planned (
  item_no varchar(40),
  issure_type varchar(1),
  naj_jit_yn varchar(1),
  required_operater varchar(1)
);
CREATE TABLE IF NOT EXISTS bas_item_loc (
  item_no varchar(40),
  stockroom varchar(20),
  loc_no varchar(20),
  loc_default varchar(1),
  loc_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS sfc_issm (
  doc_nbr varchar(20),
  doc_date timestamp,
  doc_type varchar(1),
  head_status varchar(2),
  mo_nbr varchar(20),
  mo_nbr_step varchar(10),
  process_seq varchar(10),
  process_id varchar(20),
  work_center varchar(20)
);
CREATE TABLE IF NOT EXISTS sfc_issd (
  doc_nbr varchar(20),
  doc_seq varchar(10),
  item_no varchar(40),
  stockroom varchar(20),
  loc_no varchar(20),
  tran_qty numeric,
  lot_nbr varchar(40),
  aux_qty numeric
);
CREATE TABLE IF NOT EXISTS sfc_mo_pro (
  mo_nbr varchar(20),
  mo_nbr_step varchar(10),
  process_seq varchar(10),
  process_id varchar(20),
  work_center varchar(20),
  mo_qty numeric,
  release_qty numeric,
  finish_qty numeric
);
CREATE TABLE IF NOT EXISTS sfc_mo_bom (
  mo_nbr varchar(20),
  mo_nbr_step varchar(10),
  process_seq varchar(10),
  process_id varchar(20),
  work_center varchar(20),
  item_no varchar(40),
  issue_qty numeric,
  paid_iss_qty numeric
);
CREATE TABLE IF NOT EXISTS bas_wrk (
  work_center varchar(20),
  work_center_name varchar(60)
);
CREATE TABLE IF NOT EXISTS bas_stockroom_loc (
  stockroom varchar(20),
  loc_no varchar(20),
  loc_desc varchar(60)
);
CREATE TABLE IF NOT EXISTS inv_lot_master (
  item_no varchar(40),
  lot_nbr varchar(40),
  lot_spk_1 varchar(60),
  lot_spk_2 varchar(60),
  lot_spk_3 varchar(60),
  io_date timestamp,
  expire_date timestamp
);
CREATE TABLE IF NOT EXISTS pur_receive_master (
  rec_nbr varchar(20),
  rec_date timestamp,
  kind varchar(4),
  vendor_id varchar(20),
  rec_year varchar(4),
  rec_period varchar(2),
  rec_class varchar(1),
  rec_type varchar(1)
);
CREATE TABLE IF NOT EXISTS pur_receive_detail (
  rec_nbr varchar(20),
  rec_seq varchar(10),
  item_no varchar(40),
  stockroom varchar(20),
  lot_nbr varchar(40),
  loc_no varchar(20),
  rec_unit varchar(10),
  rec_qty numeric,
  iqc_acpt_qty numeric,
  iqc_reject_qty numeric,
  transaction_code varchar(4),
  rec_detail_status varchar(2),
  posted_renew varchar(1),
  kind varchar(10),
  rs_type varchar(1),
  pur_nbr varchar(20),
  pur_seq varchar(10)
);
CREATE TABLE IF NOT EXISTS inv_current (
  inv_year varchar(4),
  period varchar(2),
  closed varchar(1)
);
CREATE TABLE IF NOT EXISTS inv_transaction_master (
  inv_nbr varchar(20),
  kind varchar(4),
  inv_date timestamp,
  inv_head_status varchar(2),
  dept_no varchar(20),
  inv_year varchar(4),
  inv_period varchar(2)
);
CREATE TABLE IF NOT EXISTS inv_transaction_detail (
  inv_nbr varchar(20),
  inv_seq varchar(10),
  kind varchar(4),
  item_no varchar(40),
  item_unit varchar(10),
  stockroom varchar(20),
  loc_no varchar(20),
  lot_nbr varchar(40),
  naj_pre_qty numeric
);
CREATE TABLE IF NOT EXISTS pur_purchase_master (
  pur_nbr varchar(20),
  vendor_id varchar(20),
  pur_head_status varchar(2)
);
CREATE TABLE IF NOT EXISTS pur_purchase_detail (
  pur_nbr varchar(20),
  pur_seq varchar(10),
  item_no varchar(30),
  pur_qty numeric,
  pur_unit varchar(10),
  stockroom varchar(10),
  rec_qty numeric,
  iqc_reject_qty numeric,
  rec_reject_qty numeric,
  plan_recv_date timestamp,
  pur_detail_status varchar(2),
  rs_type varchar(1),
  allow_qty_ctl varchar(1),
  overage_allow numeric
);
CREATE TABLE IF NOT EXISTS bas_vendor_master (
  vendor_id varchar(20),
  vendor_name_brief varchar(40),
  vendor_name varchar(100)
);
CREATE TABLE IF NOT EXISTS bas_item_pur (
  item_no varchar(30),
  pur_unit varchar(10),
  pur_unit_rate numeric
);
CREATE TABLE IF NOT EXISTS bas_item_unit (
  item_unit varchar(10),
  item_unit_name varchar(40)
);
CREATE TABLE IF NOT EXISTS bas_calendar_detail (
  calendar_id varchar(10),
  work_date timestamp,
  work_hours numeric,
  day_desc varchar(40)
);
CREATE TABLE IF NOT EXISTS pps_ctl (
  std_calendar_id varchar(10)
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
