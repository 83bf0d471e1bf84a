#!/usr/bin/env python3
"""Stand-in for the cloud server that 004 ServerHelp talks to: a small HTTP server on this machine.

Usage: python3 stubs/server/cloud_server.py PORT DATA_DIR [--account EMAIL:PASSWORD]

It answers every endpoint ServerHelp calls in the shape ServerHelp parses ("state" "200" on
success; "401" wrong password or token, "404" unknown account, "409" account exists, "400" bad
request, "403" refused: points, VIP) and keeps everything on disk under DATA_DIR: accounts, uploaded maps and nodes, images,
backups, recycle records and deletion records, returning what was stored. Accounts come from
--account or from register (getCode writes the code to DATA_DIR/outbox/<email>.txt).
It never grants VIP, a purchase or a licence: payment calls answer unpaid, VIP info says not VIP.
"""
import email.parser
import email.policy
import gzip
import hashlib
import json
import os
import sys
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

DATA = "."
LOCK = threading.Lock()


def now_ms():
    return str(int(time.time() * 1000))


def now_text():
    return time.strftime("%Y-%m-%d %H:%M:%S")


def path_of(*parts):
    p = os.path.join(DATA, *parts)
    os.makedirs(os.path.dirname(p), exist_ok=True)
    return p


def load(name, default):
    p = path_of(*name.split("/"))
    if not os.path.exists(p):
        return default
    with open(p, encoding="utf-8") as f:
        return json.load(f)


def save(name, value):
    with open(path_of(*name.split("/")), "w", encoding="utf-8") as f:
        json.dump(value, f, ensure_ascii=False, indent=1)


def hashed(password):
    return hashlib.sha256((password or "").encode("utf-8")).hexdigest()


def add_account(mail, password):
    accounts = load("accounts.json", {})
    if mail in accounts:
        return None
    accounts[mail] = {"password": hashed(password), "userId": uuid.uuid4().hex[:16], "token": "", "points": "0"}
    save("accounts.json", accounts)
    return accounts[mail]


def sign_in(mail, fresh=False):
    """Answers the log-in fields (never VIP); the token stays until the password changes."""
    accounts = load("accounts.json", {})
    acc = accounts[mail]
    if fresh or not acc.get("token"):
        acc["token"] = uuid.uuid4().hex
    save("accounts.json", accounts)
    return login_answer(mail, acc)


def login_answer(mail, acc):
    return {"state": "200", "token": acc["token"], "userId": acc["userId"], "email": mail,
            "isVip": "false", "timeExpire": "", "points": acc.get("points", "0")}


def by_token(token):
    if not token:
        return None, None
    for mail, acc in load("accounts.json", {}).items():
        if acc.get("token") == token:
            return mail, acc
    return None, None


def user_data(uid):
    return load(f"users/{uid}/data.json", {"tfiles": {}, "tnodes": {}})


def with_descendants(maps, ids):
    """The ids and every map whose parent chain leads to one of them."""
    found = set(i for i in ids if i in maps)
    grew = True
    while grew:
        grew = False
        for mid, m in maps.items():
            if mid not in found and m.get("parentId") in found:
                found.add(mid)
                grew = True
    return found


def take(data, ids):
    """Maps ids (with sub-maps) and their nodes, as lists."""
    keep = with_descendants(data["tfiles"], ids)
    return ([data["tfiles"][i] for i in keep],
            [n for n in data["tnodes"].values() if n.get("mapId") in keep])


def remove(data, maps):
    ids = set(m["identifier"] for m in maps)
    for i in ids:
        data["tfiles"].pop(i, None)
    for nid in [k for k, n in data["tnodes"].items() if n.get("mapId") in ids]:
        del data["tnodes"][nid]


def put(data, tfiles, tnodes, upload_time=None):
    for m in tfiles or []:
        if upload_time:
            m["uploadTime"] = upload_time
        data["tfiles"][m["identifier"]] = m
    for n in tnodes or []:
        data["tnodes"][n["identifier"]] = n


def ids_of(value):
    if isinstance(value, str):
        value = json.loads(value) if value.startswith("[") else [value]
    return [v["identifier"] if isinstance(v, dict) else v for v in (value or [])]


def folder_size(folder):
    total = 0
    for root, _, files in os.walk(folder):
        total += sum(os.path.getsize(os.path.join(root, f)) for f in files)
    return total


def image_entry(base, uid, name):
    p = os.path.join(DATA, "users", uid, "images", name)
    return {"srcImageUrl": f"{base}/file/image/{uid}/{name}", "ossSrcImageUrl": f"{base}/file/image/{uid}/{name}",
            "imageSize": "", "imgStorageSize": str(os.path.getsize(p)), "imgRotateAngle": "0"}


# ---- endpoints that need no account -------------------------------------------------------

def ep_login(q, h):
    accounts = load("accounts.json", {})
    acc = accounts.get(q.get("email"))
    if acc is None:
        return {"state": "404"}
    if acc["password"] != hashed(q.get("password")):
        return {"state": "401"}
    return sign_in(q["email"])


def ep_get_code(q, h):
    if not q.get("to"):
        return {"state": "400"}
    codes = load("codes.json", {})
    code = str(uuid.uuid4().int % 1000000).zfill(6)
    codes[q["to"]] = {"code": code}
    save("codes.json", codes)
    with open(path_of("outbox", q["to"] + ".txt"), "w") as f:
        f.write(code)
    return {"state": "200"}


def ep_check_code(q, h):
    codes = load("codes.json", {})
    entry = codes.get(q.get("email"))
    if not entry or entry.get("code") != q.get("code"):
        return {"state": "400"}
    entry["tmpToken"] = uuid.uuid4().hex
    save("codes.json", codes)
    return {"state": "200", "tmpToken": entry["tmpToken"]}


def tmp_token_ok(q):
    entry = load("codes.json", {}).get(q.get("email"))
    return entry is not None and q.get("tmpToken") and entry.get("tmpToken") == q.get("tmpToken")


def ep_register(q, h):
    if not tmp_token_ok(q) or not q.get("password"):
        return {"state": "400"}
    if add_account(q["email"], q["password"]) is None:
        return {"state": "409"}
    return sign_in(q["email"])


def ep_reset_password(q, h):
    accounts = load("accounts.json", {})
    if q.get("email") not in accounts:
        return {"state": "404"}
    if not tmp_token_ok(q):
        return {"state": "400"}
    accounts[q["email"]]["password"] = hashed(q.get("password"))
    save("accounts.json", accounts)
    return {"state": "200", "token": sign_in(q["email"], True)["token"]}


def ep_change_password(q, h):
    accounts = load("accounts.json", {})
    acc = accounts.get(q.get("email"))
    if acc is None:
        return {"state": "404"}
    if acc["password"] != hashed(q.get("oldPassword")):
        return {"state": "401"}
    acc["password"] = hashed(q.get("newPassword"))
    save("accounts.json", accounts)
    return {"state": "200", "token": sign_in(q["email"], True)["token"]}


def ep_shared_login(q, h):
    if q.get("email"):
        return ep_login(q, h)
    mail, acc = by_token(q.get("token"))
    return {"state": "200", "token": acc["token"]} if acc else {"state": "401"}


def ep_school_login(q, h):
    if q.get("email"):
        answer = ep_login(q, h)
        return {"state": answer["state"], "token": answer.get("token", "")}
    mail, acc = by_token(q.get("token"))
    return {"state": "200", "token": acc["token"]} if acc else {"state": "401", "token": ""}


def ep_questionnaire(q, h):
    return {"state": "200", "url": h.base + "/questionnaire/page"}


def ep_feedback(q, h):
    save(f"feedback/{now_ms()}.json", q)
    return {"code": "200"}


def ep_pay_qr(q, h):
    # Stand-in takes no payment: no order is opened, the purchase stays unpaid.
    return {"succ": False, "statusCode": "402", "msg": "unpaid", "data": None}


def ep_ly_pay(q, h):
    return {"succ": "false", "statusCode": "402", "data": None, "time": now_text()}


def ep_prices(q, h):
    return {"state": "200", "data": [{"functionId": "vip_month", "subject": "VIP 1 month", "RealPrice": 10.0, "VipType": 1}]}


PUBLIC = {
    "/user/login": ep_login, "/user/getCode": ep_get_code, "/user/checkedCode": ep_check_code,
    "/user/registered": ep_register, "/user/resetpassword": ep_reset_password,
    "/user/changepassword": ep_change_password, "/user/loginSharedData": ep_shared_login,
    "/school/schoolLogin": ep_school_login, "/questionnaire/getQuestionnaire": ep_questionnaire,
    "/ab/getAbTest": lambda q, h: {"state": "200", "testType": "Z"},
    "/ab/getAbTestRecords": lambda q, h: {"state": "200", "data": []},
    "/ab/getAppPayPriceV2": ep_prices,
    "/edition/getEdition": lambda q, h: {"state": "200", "edition": "1.0.0", "platform": q.get("platform", "")},
    "/file/getEdition": lambda q, h: {"state": "200", "edition": "1.0.0", "content": "", "force": "0", "url": "", "cycle": 0},
    "/custom/getQQGRCode": lambda q, h: {"state": "200", "qqGRCodeInfo": {"groupNumber": "0", "qrCodeUrl": ""}},
    "/user/checkUserSync": lambda q, h: {"state": "200", "sync": "false"},
    "/paperMenu/getPaperMenuRootNode": lambda q, h: {"state": "200", "data": load("knowledge.json", [])},
    "/transit/addData": ep_feedback,
    "/appPay/api/alipay/order/getQrCode": ep_pay_qr, "/appPay/api/weixin/order/getQrCode": ep_pay_qr,
    "/appPay/api/lenovo/order/trade": ep_ly_pay,
}


# ---- endpoints for a signed-in account (token) -------------------------------------------

def ep_check_token(u, q, h):
    return login_answer(u["email"], u["acc"])


def ep_memory(u, q, h):
    return {"state": "200", "token": u["token"], "usedMemory": folder_size(os.path.join(DATA, "users", u["uid"])),
            "totalMemory": 100 * 1024 * 1024}


def ep_points(u, q, h):
    accounts = load("accounts.json", {})
    acc = accounts[u["email"]]
    points = float(acc.get("points") or 0)
    if points < 10:
        return {"state": "403"}
    acc["points"] = str(points - 10)
    save("accounts.json", accounts)
    return {"state": "200"}


def ep_push_vip(u, q, h):
    return {"state": "403", "isVip": "false"}


def ep_project_list(u, q, h):
    tops = [m for m in user_data(u["uid"])["tfiles"].values() if not m.get("parentId")]
    return {"state": "200", "tworkspaces": [{"identifier": m["identifier"], "name": m.get("name") or ""} for m in tops]}


def ep_info_list(u, q, h):
    return {"state": "200", "modifyPriority": "", "tfiles": list(user_data(u["uid"])["tfiles"].values())}


def ep_all_data(u, q, h):
    data = user_data(u["uid"])
    return {"state": "200", "tfiles": list(data["tfiles"].values()), "tnodes": list(data["tnodes"].values())}


def ep_download(u, q, h):
    data = user_data(u["uid"])
    ids = ids_of(q.get("tfiles") or q.get("tworkspaces"))
    if not ids and "tworkspaces" not in q and "tfiles" not in q:
        return ep_all_data(u, q, h)
    tfiles, tnodes = take(data, ids)
    return {"state": "200", "tfiles": tfiles, "tnodes": tnodes}


def ep_upload(u, q, h):
    data = user_data(u["uid"])
    stamp = now_ms()
    put(data, q.get("tfiles"), q.get("tnodes"), stamp)
    save(f"users/{u['uid']}/data.json", data)
    return {"state": "200", "uploadTime": stamp}


def ep_image_up(u, q, h):
    names = {}
    for name, content in q.get("_files", []):
        with open(path_of("users", u["uid"], "images", name), "wb") as f:
            f.write(content)
        names[name] = name
    return {"state": "200", "imageNameMap": names,
            "imageUrl": [image_entry(h.base, u["uid"], n)["srcImageUrl"] for n in names]}


def ep_image_urls(u, q, h):
    found = {}
    for rec in q.get("data") or []:
        name = os.path.basename((rec.get("imagePath") or rec.get("identifier") or "").replace("\\", "/"))
        if name and os.path.exists(os.path.join(DATA, "users", u["uid"], "images", name)):
            found[name] = image_entry(h.base, u["uid"], name)
    return {"state": "200", "imageMap": found}


def ep_copy_images(u, q, h):
    copied = {}
    for rec in q.get("data") or []:
        src = (rec.get("srcImageUrl") or "").split("/file/image/")[-1].split("/")
        source = os.path.join(DATA, "users", src[0], "images", src[1]) if len(src) == 2 else ""
        if not source or not os.path.exists(source):
            continue
        new_name = uuid.uuid4().hex + "_" + src[1]
        with open(source, "rb") as f, open(path_of("users", u["uid"], "images", new_name), "wb") as g:
            g.write(f.read())
        entry = image_entry(h.base, u["uid"], new_name)
        copied[new_name] = {"identifier": rec.get("identifier"), "imagePath": new_name, "srcImageUrl": entry["srcImageUrl"],
                            "imgStorageSize": int(entry["imgStorageSize"]), "imgRotateAngle": rec.get("imgRotateAngle", 0)}
    return {"state": "200", "imageMap": copied}


def ep_image_by_tfile(u, q, h):
    data = user_data(u["uid"])
    ids = set(ids_of(q.get("tfiles")))
    result = {}
    for n in data["tnodes"].values():
        if n.get("mapId") in ids and n.get("imgUrl"):
            name = os.path.basename(n["imgUrl"].replace("\\", "/"))
            result.setdefault(n["mapId"], []).append({"identifier": n["identifier"], "imageUrl": f"{h.base}/file/image/{u['uid']}/{name}"})
    return {"state": "200", "tfiles": result}


def ep_backup(u, q, h):
    data = user_data(u["uid"])
    line = uuid.uuid4().hex
    save(f"users/{u['uid']}/backups/{line}.json", {"lineId": line, "createDate": now_text(),
                                                   "tfiles": list(data["tfiles"].values()), "tnodes": list(data["tnodes"].values())})
    return {"state": "200"}


def backups(uid):
    folder = os.path.join(DATA, "users", uid, "backups")
    items = [load(f"users/{uid}/backups/{f}", {}) for f in (os.listdir(folder) if os.path.isdir(folder) else [])]
    return sorted(items, key=lambda b: b["createDate"], reverse=True)


def backup_data(backup):
    return {"tfiles": {m["identifier"]: m for m in backup["tfiles"]}, "tnodes": {n["identifier"]: n for n in backup["tnodes"]}}


def ep_backup_list(u, q, h):
    return {"state": "200", "userDataBackups": [{"lineId": b["lineId"], "createDate": b["createDate"]} for b in backups(u["uid"])]}


def find_backup(u, line):
    return next((b for b in backups(u["uid"]) if b["lineId"] == line), None)


def ep_backup_files(u, q, h):
    b = find_backup(u, q.get("lineId"))
    return {"state": "200", "tfiles": b["tfiles"]} if b else {"state": "404"}


def ep_backup_nodes(u, q, h):
    for b in backups(u["uid"]):
        nodes = [n for n in b["tnodes"] if n.get("mapId") == q.get("identifier")]
        if nodes or any(m["identifier"] == q.get("identifier") for m in b["tfiles"]):
            return {"state": "200", "tnodes": nodes}
    return {"state": "404"}


def ep_backup_restore(u, q, h):
    b = find_backup(u, q.get("lineId"))
    if not b:
        return {"state": "404"}
    source = backup_data(b)
    ids = ids_of(q.get("identifiers")) or list(source["tfiles"])
    tfiles, tnodes = take(source, ids)
    data = user_data(u["uid"])
    stamp = now_ms()
    put(data, tfiles, tnodes, stamp)
    save(f"users/{u['uid']}/data.json", data)
    return {"state": "200", "uploadTime": stamp}


def ep_recycle(u, q, h):
    data = user_data(u["uid"])
    recycle = load(f"users/{u['uid']}/recycle.json", [])
    ids = ids_of(q.get("tfiles"))
    groups = [(i, 1) for i in ids if i in data["tfiles"]]
    if not ids:  # the whole project
        groups = [("project-" + now_ms(), 0)]
    for identifier, kind in groups:
        tfiles, tnodes = take(data, [identifier]) if kind else (list(data["tfiles"].values()), list(data["tnodes"].values()))
        remove(data, tfiles)
        name = tfiles[0].get("name") if kind and tfiles else "all"
        recycle.append({"id": len(recycle) + 1, "identifier": identifier, "name": name, "recycleTime": now_text(),
                        "type": kind, "tfiles": tfiles, "tnodes": tnodes})
    if ids and not groups:
        return {"state": "404"}
    save(f"users/{u['uid']}/data.json", data)
    save(f"users/{u['uid']}/recycle.json", recycle)
    return {"state": "200"}


def ep_recycle_list(u, q, h):
    return {"state": "200", "datas": [{"id": r["id"], "name": r["name"], "identifier": r["identifier"], "expireTime": "",
                                       "recycleTime": r["recycleTime"], "type": r["type"], "userId": u["uid"]}
                                      for r in load(f"users/{u['uid']}/recycle.json", [])]}


def ep_file_recycle_list(u, q, h):
    return {"state": "200", "datas": [{k: r[k] for k in ("name", "identifier", "recycleTime", "type", "tfiles")}
                                      for r in load(f"users/{u['uid']}/recycle.json", [])]}


def ep_recycle_download(u, q, h):
    ids = set(ids_of(q.get("tfiles")))
    items = [r for r in load(f"users/{u['uid']}/recycle.json", []) if r["identifier"] in ids]
    return {"state": "200", "tfiles": [m for r in items for m in r["tfiles"]], "tnodes": [n for r in items for n in r["tnodes"]]}


def ep_recycle_restore(u, q, h):
    ids = set(ids_of(q.get("tfiles")))
    recycle = load(f"users/{u['uid']}/recycle.json", [])
    items = [r for r in recycle if r["identifier"] in ids]
    if not items:
        return {"state": "404"}
    data = user_data(u["uid"])
    for r in items:
        put(data, r["tfiles"], r["tnodes"])
    save(f"users/{u['uid']}/data.json", data)
    save(f"users/{u['uid']}/recycle.json", [r for r in recycle if r["identifier"] not in ids])
    return {"state": "200"}


def ep_delete(u, q, h):
    recycle = load(f"users/{u['uid']}/recycle.json", [])
    deletes = load(f"users/{u['uid']}/deletes.json", [])
    ids = set(ids_of(q.get("tfiles")) + ids_of(q.get("tworkspaces")))
    if q.get("tworkspaces"):
        data = user_data(u["uid"])
        tfiles, _ = take(data, list(ids))
        remove(data, tfiles)
        save(f"users/{u['uid']}/data.json", data)
    for i in ids:
        deletes.append({"identifier": i, "uploadTime": now_ms()})
    save(f"users/{u['uid']}/recycle.json", [r for r in recycle if r["identifier"] not in ids])
    save(f"users/{u['uid']}/deletes.json", deletes)
    return {"state": "200"}


def ep_knowledge_add(u, q, h):
    menus = load("knowledge.json", [])
    results = [{"identifier": d.get("identifier") or uuid.uuid4().hex, "state": "200"} for d in q.get("data") or []]
    menus = [m for m in menus if m.get("pathName") != q.get("originalPathName")]
    menus.append({"pathName": q.get("pathName"), "data": q.get("data") or []})
    save("knowledge.json", menus)
    return {"state": "200", "data": results}


def student(q):
    for mail, acc in load("accounts.json", {}).items():
        if acc["userId"] == q.get("userId"):
            return user_data(acc["userId"])
    return None


def ep_student_files(u, q, h):
    data = student(q)
    return {"state": "200", "tfiles": list(data["tfiles"].values())} if data else {"state": "404"}


def ep_student_file(u, q, h):
    data = student(q)
    if not data or q.get("identifier") not in data["tfiles"]:
        return {"state": "404"}
    return {"state": "200", "tnodes": [n for n in data["tnodes"].values() if n.get("mapId") == q["identifier"]]}


SIGNED_IN = {
    "/user/checkedToken": ep_check_token, "/user/getUserMemoryInfo": ep_memory, "/user/updatePoints": ep_points,
    "/user/microsoftPushVip": ep_push_vip,
    "/data/dataSynchronousList": ep_project_list, "/data/dataInfoGzipList": ep_info_list,
    "/data/getDataListByUserId": ep_all_data, "/data/fileGzipSynchronousDownload": ep_download,
    "/data/dataSynchronousDownload": ep_download, "/data/fileSynchronousUpload": ep_upload,
    "/data/getImageUrlByTfile": ep_image_by_tfile, "/data/getUserDataBackupList": ep_backup_list,
    "/data/dataBackup": ep_backup, "/data/dataRecovery": ep_backup_restore,
    "/data/getDataPreviewTfileList": ep_backup_files, "/data/getDataPreviewTnodeList": ep_backup_nodes,
    "/file/up": ep_image_up, "/file/downloadImageUrl": ep_image_urls, "/file/copyImages": ep_copy_images,
    "/recycle/dataRecycle": ep_recycle, "/recycle/restoreDataRecycle": ep_recycle_restore,
    "/recycle/deleteRecycle": ep_delete, "/recycle/dataRecycleList": ep_recycle_list,
    "/recycle/dataFileRecycleGzipList": ep_file_recycle_list, "/recycle/getFileDeleteRecord":
        lambda u, q, h: {"state": "200", "data": load(f"users/{u['uid']}/deletes.json", [])},
    "/recycle/dataRecycleGzipDownload": ep_recycle_download, "/recycle/dataFileRecycleGzipDownload": ep_recycle_download,
    "/paperMenu/automaticCreateData": ep_knowledge_add,
    "/school/getStudentTfileList": ep_student_files, "/school/downloadStudentTfile": ep_student_file,
}


def route(path):
    """Finds the endpoint whose name ends the path (any base path before it)."""
    for table in (PUBLIC, SIGNED_IN):
        for name, func in table.items():
            if path.endswith(name):
                return table, func
    return None, None


class Handler(BaseHTTPRequestHandler):
    @property
    def base(self):
        return "http://" + self.headers.get("Host", "127.0.0.1") + "/mindMaker"

    def log_message(self, fmt, *args):
        pass

    def send(self, code, body, content_type="application/json; charset=utf-8", packed=False):
        if packed:
            body = gzip.compress(body)
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        if packed:
            self.send_header("Content-Encoding", "gzip")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = self.path.split("?")[0]
        if "/file/image/" in path:
            uid, name = path.split("/file/image/")[1].split("/")[:2]
            p = os.path.join(DATA, "users", os.path.basename(uid), "images", os.path.basename(name))
            if os.path.exists(p):
                with open(p, "rb") as f:
                    return self.send(200, f.read(), "application/octet-stream")
            return self.send(404, b"")
        if path.endswith("/questionnaire/page"):
            return self.send(200, b"<html><body>questionnaire</body></html>", "text/html; charset=utf-8")
        self.answer(path, {})

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Content-Encoding", "").lower() == "gzip":
            raw = gzip.decompress(raw)
        kind = self.headers.get("Content-Type", "")
        if kind.startswith("application/json"):
            q = json.loads(raw.decode("utf-8") or "{}")
        elif kind.startswith("multipart/form-data"):
            q = {"_files": []}
            message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
                b"Content-Type: " + kind.encode() + b"\r\n\r\n" + raw)
            for part in message.iter_parts():
                name, filename = part.get_param("name", header="content-disposition"), part.get_filename()
                if filename:
                    q["_files"].append((os.path.basename(filename), part.get_payload(decode=True)))
                else:
                    q[name] = part.get_payload(decode=True).decode("utf-8")
            q["data"] = json.loads(q.get("data") or "[]")
        else:
            q = {k: v[0] for k, v in parse_qs(raw.decode("utf-8"), keep_blank_values=True).items()}
        self.answer(self.path.split("?")[0], q)

    def answer(self, path, q):
        table, func = route(path)
        if func is None:
            return self.send(404, b'{"state":"404"}')
        with LOCK:
            if table is PUBLIC:
                result = func(q, self)
            else:
                mail, acc = by_token(q.get("token") or self.headers.get("token"))
                if acc is None:
                    result = {"state": "401"}
                else:
                    user = {"email": mail, "acc": acc, "uid": acc["userId"], "token": acc["token"]}
                    result = func(user, q, self)
                    if result.get("state") == "200":
                        result.update({"token": acc["token"], "userId": acc["userId"], "email": mail})
        self.send(200, json.dumps(result, ensure_ascii=False).encode("utf-8"), packed="gzip" in self.headers.get("Accept-Encoding", ""))


def main(argv):
    global DATA
    if len(argv) < 3:
        print(__doc__)
        return 2
    port, DATA = int(argv[1]), os.path.abspath(argv[2])
    os.makedirs(DATA, exist_ok=True)
    if "--account" in argv:
        mail, password = argv[argv.index("--account") + 1].split(":", 1)
        add_account(mail, password)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"stand-in cloud server on http://127.0.0.1:{port} data {DATA}", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
