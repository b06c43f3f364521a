create table roles (id int, is_admin bool);
create table role_functions (role_id int, oid text);
create table users (id int, role_id int, home_url text);
create table departments (id int, name text);
create table user_departments (user_id int, department_id int);
create table employees (id int, number int, name text, department_id int, date_birth date, active bool);
create table cost_centers (id int, name text);
create table tasks (id int, cost_center_id int, name text);
create table system_audit (audit_type text, desc_pt text, desc_en text, desc_fr text, desc_es text, user_id int, source text, id serial);

insert into roles values (1, true), (2, false), (3, false);
insert into role_functions values (1, 'employees.view'), (1, 'employees.edit'), (1, 'employees.export'),
    (2, 'employees.view');
insert into users values (1, 1, '/Default.aspx'), (2, 2, '/Default.aspx'), (3, 3, '/Login.aspx');
insert into departments values (1, 'Sales'), (2, 'Support'), (3, 'Finance');
insert into user_departments values (1, 1), (1, 2), (2, 2);
insert into employees values (1, 101, 'Maria Silva', 1, '1985-03-02', true), (2, 102, 'Joao Costa', 1, '1990-07-15', true),
    (3, 201, 'Luis Pinto', 2, '1979-11-30', true), (4, 202, 'Sara Lopes', 2, '1995-01-09', false);
insert into cost_centers values (1, 'Internal'), (2, 'Client projects');
insert into tasks values (1, 1, 'Meetings'), (2, 1, 'Training'), (3, 2, 'Development');
