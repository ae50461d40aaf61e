#!/usr/bin/env bash
# Builds both sites and serves them on loopback until stopped: EmployeeTraining at
# http://127.0.0.1:8080/ and WordNestingAndGrouping at http://127.0.0.1:8081/, each through
# Debian's fastcgi-mono-server4 behind nginx.
set -e
cd "$(dirname "$0")"
for project in src/*/*.csproj; do
  dotnet build "$project" -nologo -v quiet
done

run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

servers=""
for site in EmployeeTraining:8080:9080 WordNestingAndGrouping:8081:9081; do
  IFS=: read -r name port fastcgi <<< "$site"
  fastcgi-mono-server4 /applications=/:"$PWD/src/$name" /socket=tcp:127.0.0.1:$fastcgi > "$run/$name.log" 2>&1 &
  pids+=($!)
  servers+="server { listen 127.0.0.1:$port; location / { include /etc/nginx/fastcgi_params;
    fastcgi_param SCRIPT_FILENAME $PWD/src/$name\$fastcgi_script_name; fastcgi_param PATH_INFO \"\";
    fastcgi_index Default.aspx; fastcgi_pass 127.0.0.1:$fastcgi; } }
"
done
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  fastcgi_max_temp_file_size 0;
  $servers
}
CONF
nginx -p "$run" -c "$run/nginx.conf" &
pids+=($!)
echo "EmployeeTraining: http://127.0.0.1:8080/  WordNestingAndGrouping: http://127.0.0.1:8081/"
wait
