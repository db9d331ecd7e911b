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
  safety_qty numeric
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
